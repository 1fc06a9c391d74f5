// Stand-in for CommunityToolkit.Maui's Popup (the package registry doesn't serve the toolkit).
// A popup is a ContentView; the open ones form a stack that the host shows over the page.
using Microsoft.Maui.Controls;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]

namespace CommunityToolkit.Maui.Views;

[ContentProperty("Content")]
public class Popup : ContentView
{
    static readonly List<Popup> openPopups = new();
    TaskCompletionSource<object?>? result;

    /// <summary>The popups shown now, the top one last.</summary>
    public static IReadOnlyList<Popup> OpenPopups => openPopups;

    public bool CanBeDismissedByTappingOutsideOfPopup { get; set; } = true;

    internal Task<object?> Show(Page page)
    {
        result = new TaskCompletionSource<object?>();
        Parent = page;
        openPopups.Add(this);
        return result.Task;
    }

    /// <summary>Hands the result to the caller awaiting ShowPopupAsync; safe twice, and on a popup never shown.</summary>
    public void Close(object? result = null)
    {
        if (!openPopups.Remove(this))
            return;
        Parent = null;
        this.result?.TrySetResult(result);
    }
}

public static class PopupExtensions
{
    public static Task<object?> ShowPopupAsync(this Page page, Popup popup) => popup.Show(page);
}
