/*
 * Builds the MAUI app with the community toolkit and two named Open Sans fonts.
 */
using CommunityToolkit.Maui;
using Application = Microsoft.Maui.Controls.Application;

namespace RentaRia
{
    public static class MauiProgram
    {
        public static MauiApp CreateMauiApp()
        {
            var builder = MauiApp.CreateBuilder();
            builder.UseMauiApp<App>().UseMauiCommunityToolkit()
                .ConfigureFonts(fonts =>
                {
                    fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                    fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
                });

            // Registering the provider lets Encoding.GetEncoding resolve legacy code pages that
            // .NET does not include by default.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);

            return builder.Build();
        }
    }
}
