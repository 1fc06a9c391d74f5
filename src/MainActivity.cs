/*
 * Android launcher activity that fixes how the app is shown on screen. It keeps the screen on and
 * hides the system bars in sticky immersive mode. Phones stay portrait with night mode off, and
 * tablets switch to sensor landscape. The font scale is pinned to 1 before the base context
 * attaches, so the system font size setting does not resize the layout.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using Android.Content.Res;
using Microsoft.Maui.Devices;

namespace RentaRia
{
    [Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait,
        Icon = "@drawable/AppIconPubLine", RoundIcon = "@drawable/AppIconPubLine")]
    public class MainActivity : MauiAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Window.SetFlags(WindowManagerFlags.KeepScreenOn, WindowManagerFlags.KeepScreenOn);

            if (DeviceInfo.Current.Idiom == DeviceIdiom.Phone)
            {
                AppCompatDelegate.DefaultNightMode = AppCompatDelegate.ModeNightNo;
            }

            Window.DecorView.SystemUiVisibility = (StatusBarVisibility)(SystemUiFlags.HideNavigation |
                                                                        SystemUiFlags.Fullscreen |
                                                                        SystemUiFlags.Immersive |
                                                                        SystemUiFlags.ImmersiveSticky);

            // This overrides the Portrait orientation set in the Activity attribute, but only on
            // tablets.
            if (DeviceInfo.Current.Idiom == DeviceIdiom.Tablet)
            {
                RequestedOrientation = ScreenOrientation.SensorLandscape;
            }
        }

        public static bool IsTablet(Context context)
        {
            // The mask keeps only the screen size class bits.
            var size = (int)context.Resources.Configuration.ScreenLayout & (int)ScreenLayout.SizeMask;

            // Both the Large and XLarge size classes meet this test.
            if (size >= (int)ScreenLayout.SizeLarge)
                return true;

            return false;
        }

        protected override void AttachBaseContext(Android.Content.Context @base)
        {
            // Works on a copy, so the base context's own configuration is left unchanged.
            Configuration configuration = new Configuration(@base.Resources.Configuration);
            configuration.FontScale = 1f; 
            ApplyOverrideConfiguration(configuration);

            base.AttachBaseContext(@base);
        }
    }
}
