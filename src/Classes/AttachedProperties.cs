/*
 * Declares attached bindable properties that let any MAUI BindableObject carry extra values: two
 * DataRows, an origin string and a state string, a list position, initial and selected colours, a
 * timestamp and a Button. Each value is a static BindableProperty paired with a Get and a Set
 * accessor. The accessors read or write the value in the target object's own property store, so
 * each view instance keeps its own copy. Getters cast the stored object to the declared type, and
 * the reference-typed properties return their null default when unset.
 */
using System.Data;

namespace RentaRia.Classes
{
    public static class AttachedProperties
    {
        /// <summary>
        /// Primary DataRow slot. SecondaryDataRowProperty below is a separate slot, so one view can
        /// point at two rows at once without overwriting either.
        /// </summary>
        public static readonly BindableProperty DataRowProperty = BindableProperty.CreateAttached("DataRow", typeof(DataRow), typeof(DataRow), null);

        public static DataRow GetDataRow(BindableObject view)
        {
            return (DataRow)view.GetValue(DataRowProperty);
        }

        public static void SetDataRow(BindableObject view, DataRow value)
        {
            view.SetValue(DataRowProperty, value);
        }

        public static readonly BindableProperty SecondaryDataRowProperty = BindableProperty.CreateAttached("SecondaryDataRow", typeof(DataRow), typeof(DataRow), null);

        public static DataRow GetSecondaryDataRow(BindableObject view)
        {
            return (DataRow)view.GetValue(SecondaryDataRowProperty);
        }

        public static void SetSecondaryDataRow(BindableObject view, DataRow value)
        {
            view.SetValue(SecondaryDataRowProperty, value);
        }

        public static readonly BindableProperty OriginProperty = BindableProperty.CreateAttached("Origin", typeof(string), typeof(string), null);

        public static string GetOrigin(BindableObject view)
        {
            return (string)view.GetValue(OriginProperty);
        }

        public static void SetOrigin(BindableObject view, string value)
        {
            view.SetValue(OriginProperty, value);
        }

        /// <summary>
        /// Holds an integer position. GetListPosition unboxes the stored object straight to int.
        /// </summary>
        public static readonly BindableProperty ListPositionProperty = BindableProperty.CreateAttached("ListPosition", typeof(int), typeof(int), null);

        public static int GetListPosition(BindableObject view)
        {
            return (int)view.GetValue(ListPositionProperty);
        }

        public static void SetListPosition(BindableObject view, int value)
        {
            view.SetValue(ListPositionProperty, value);
        }

        public static readonly BindableProperty StateProperty = BindableProperty.CreateAttached("State", typeof(string), typeof(string), null);

        public static string GetState(BindableObject view)
        {
            return (string)view.GetValue(StateProperty);
        }

        public static void SetState(BindableObject view, string value)
        {
            view.SetValue(StateProperty, value);
        }

        /// <summary>
        /// Registered under the name ColorInitial, and SelectedColorProperty under ColorSelected.
        /// These names differ from the InitialColor and SelectedColor accessor names, and any
        /// lookup by property name sees the registered string.
        /// </summary>
        public static readonly BindableProperty InitialColorProperty = BindableProperty.CreateAttached("ColorInitial", typeof(Microsoft.Maui.Graphics.Color), typeof(Microsoft.Maui.Graphics.Color), null);

        public static Microsoft.Maui.Graphics.Color GetInitialColor(BindableObject view)
        {
            return (Microsoft.Maui.Graphics.Color)view.GetValue(InitialColorProperty);
        }

        public static void SetInitialColor(BindableObject view, Microsoft.Maui.Graphics.Color value)
        {
            view.SetValue(InitialColorProperty, value);
        }
        public static readonly BindableProperty SelectedColorProperty = BindableProperty.CreateAttached("ColorSelected", typeof(Microsoft.Maui.Graphics.Color), typeof(Microsoft.Maui.Graphics.Color), null);

        public static Microsoft.Maui.Graphics.Color GetSelectedColor(BindableObject view)
        {
            return (Microsoft.Maui.Graphics.Color)view.GetValue(SelectedColorProperty);
        }

        public static void SetSelectedColor(BindableObject view, Microsoft.Maui.Graphics.Color value)
        {
            view.SetValue(SelectedColorProperty, value);
        }

        /// <summary>
        /// Lets a view carry a DateTime beside its other attached values. The getter unboxes the
        /// stored object to DateTime.
        /// </summary>
        public static readonly BindableProperty TimeStampProperty = BindableProperty.CreateAttached("TimeStamp", typeof(DateTime), typeof(DateTime), null);

        public static DateTime GetTimeStamp(BindableObject view)
        {
            return (DateTime)view.GetValue(TimeStampProperty);
        }

        public static void SetTimeStamp(BindableObject view, DateTime value)
        {
            view.SetValue(TimeStampProperty, value);
        }

        /// <summary>
        /// Only the Button reference is stored. The button is not created or added to any layout
        /// here.
        /// </summary>
        public static readonly BindableProperty AttachedButtonProperty = BindableProperty.CreateAttached("AttachedButton", typeof(Button), typeof(Button), null);

        public static Button GetAttachedButton(BindableObject view)
        {
            return (Button)view.GetValue(AttachedButtonProperty);
        }

        public static void SetAttachedButton(BindableObject view, Button value)
        {
            view.SetValue(AttachedButtonProperty, value);
        }
    }
}
