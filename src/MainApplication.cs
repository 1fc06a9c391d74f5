/*
 * Android application entry point. It turns night mode off when the app is constructed. It adds
 * one Entry handler mapping, then hands the app build to MauiProgram.
 */
using Android.App;
using Android.Runtime;
using AndroidX.AppCompat.App;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using Microsoft.Maui.Handlers;

namespace RentaRia
{
    [Application]
    public class MainApplication : MauiApplication
    {
        public MainApplication(IntPtr handle, JniHandleOwnership ownership)
            : base(handle, ownership)
        {
            AppCompatDelegate.DefaultNightMode = AppCompatDelegate.ModeNightNo;
        }

        protected override Microsoft.Maui.Hosting.MauiApp CreateMauiApp()
        {
            // The mapping runs for every Entry. It acts only on NoUnderlineEntry instances whose
            // NoUnderline flag is set, by making the native background tint transparent.
            EntryHandler.Mapper.AppendToMapping("NoUnderline", (h, v) =>
            {
                if (v is CustomControls.NoUnderlineEntry noUnderlineEntry && noUnderlineEntry.NoUnderline)
                {
                    // Disable entry underline on Android
                    h.PlatformView.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(Microsoft.Maui.Graphics.Colors.Transparent.ToAndroid());
                }
            });

            return MauiProgram.CreateMauiApp();
        }
    }
}
