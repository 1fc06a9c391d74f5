// Stand-in for CommunityToolkit.Maui's Snackbar and SnackbarOptions: the host prints the text.
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using CommunityToolkit.Maui.Core;

namespace CommunityToolkit.Maui.Core
{
    public class SnackbarOptions
    {
        public Color BackgroundColor { get; set; } = Colors.Gray;
        public Color TextColor { get; set; } = Colors.Black;
        public Color ActionButtonTextColor { get; set; } = Colors.Black;
        public CornerRadius CornerRadius { get; set; }
    }
}

namespace CommunityToolkit.Maui.Alerts
{
    public class Snackbar
    {
        public string Text { get; init; } = "";
        public string ActionButtonText { get; init; } = "";
        public Action? Action { get; init; }
        public TimeSpan Duration { get; init; }

        /// <summary>
        /// visualOptions is ignored here; the toolkit styles the bar with it.
        /// </summary>
        public static Snackbar Make(string message, Action? action = null, string actionButtonText = "OK",
            TimeSpan? duration = null, SnackbarOptions? visualOptions = null) =>
            new() { Text = message, Action = action, ActionButtonText = actionButtonText, Duration = duration ?? TimeSpan.FromSeconds(3) };

        /// <summary>
        /// Prints the text and completes at once, where the toolkit shows a bar for Duration.
        /// </summary>
        public Task Show(CancellationToken token = default)
        {
            Console.WriteLine("[snackbar] " + Text);
            return Task.CompletedTask;
        }
    }

    public static class SnackbarExtensions
    {
        public static Task DisplaySnackbar(this VisualElement visualElement, string message, Action? action = null,
            string actionButtonText = "OK", TimeSpan? duration = null, SnackbarOptions? visualOptions = null,
            CancellationToken token = default) =>
            Snackbar.Make(message, action, actionButtonText, duration, visualOptions).Show(token);
    }
}
