/*
 * Declares, inside the partial page class, a private nested enum with five named states.
 */
using CommunityToolkit.Maui.Views;
using System.Timers;
using Plugin.Connectivity;
using Microsoft.Maui.Controls.Shapes;
using Timer = System.Timers.Timer;

namespace RentaRia.Pages;

public partial class Page_Comanda_Tableta : ContentPage
{
    #region Proprietati
    /// <summary>
    /// Being private, it is usable only within this class; Normal, the first member, is the enum's
    /// default value (zero).
    /// </summary>
    private enum BaraEditare
    {
        Normal,
        Comandat,
        Preparat,
        Servit,
        Discount
    }
    #endregion
}
