/*
 * Sets up the app at startup and logs crashes. It makes a Romanian culture with dot separators the
 * default for every thread and keeps the theme light. It opens the splash page inside a navigation
 * stack. Unhandled exceptions go to an error file as the message plus a name taken from the
 * failing type.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using RentaRia.Classes;
using RentaRia.Pages;

namespace RentaRia
{
    public partial class App : Application
    {
        /// <summary>
        /// The culture starts from ro-RO but replaces its separators, so 1234.5 formatted with "N1"
        /// gives "1 234.5".
        /// </summary>
        public static CultureInfo CurrentCulture { get; set; } = new CultureInfo("ro-RO")
        {
            NumberFormat = new NumberFormatInfo
            {
                NumberDecimalSeparator = ".",
                CurrencyDecimalSeparator = ".",
                CurrencyGroupSeparator = " ",
                NumberGroupSeparator = " "
            },
            DateTimeFormat = new DateTimeFormatInfo
            {
                DateSeparator = ".",
                ShortDatePattern = "dd.MM.yyyy"
            }
        };
        
        public App()
        {
            // These defaults apply to threads that have not set their own culture.
            CultureInfo.DefaultThreadCurrentCulture = CurrentCulture;
            CultureInfo.DefaultThreadCurrentUICulture = CurrentCulture;
            
            InitializeComponent();

            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(HandleUnhandledException);
            
            Current.UserAppTheme = AppTheme.Light;
            // Switches back to light whenever the system theme changes, so the user's dark mode
            // never takes effect.
            RequestedThemeChanged += (s, e) => { Current.UserAppTheme = AppTheme.Light; };

            MainPage = new NavigationPage(new Page_SplashScreen());
        }

        // the unhandled exceptions catcher
        async void HandleUnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            try
            {
                Exception e = args.ExceptionObject as Exception;
                string methodName = GetMethodName(e);
                // WriteAllText overwrites the file, so only the latest crash is kept.
                File.WriteAllText(Global.ErrorsFilePath, e.Message + Environment.NewLine + methodName);

                Debug.WriteLine("Critical Crash" + e.Message + methodName);
            }
            catch (Exception ex)
            {
                string message = ex.Message;
            }
        }

        public static string GetMethodName(Exception ex)
        {
            // If TargetSite or its type is null, null passes through GetStringBetween unchanged.
            return GetStringBetween(ex.TargetSite?.DeclaringType?.Name, "<", ">");
        }

        public static string GetStringBetween(string s, string first, string last)
        {
            if (Functions.IsNullOrEmpty(s)) { return s; }
            string token = s;
            // If first is absent, IndexOf returns -1, +1 gives 0 and the whole string is kept;
            // "<OnClick>d__5" becomes "OnClick>d__5".
            if (!Functions.IsNullOrEmpty(first)) { token = token.Substring(token.IndexOf(first) + 1); }
            if (!Functions.IsNullOrEmpty(last))
            {
                int i = token.IndexOf(last);
                // The token is cut at ">", index 7 here, giving "OnClick"; a match at index 0
                // leaves the token as it is.
                if (i > 0) { token = token.Substring(0, i); }
            }

            return token;
        }
    }
}
