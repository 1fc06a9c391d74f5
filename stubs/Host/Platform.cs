// Stand-in for the Android device and MAUI's platform layer: the platform pieces that the app's
// code reaches. Handlers that only carry the MauiContext (so animations find their manager),
// named font sizes, ScrollView scrolling, focus, and alerts shown like popups.
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Animations;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;

namespace RentaRia.Host;

/// <summary>The MauiApp's services, with the UI thread's dispatcher, the animation manager and the alert display.</summary>
sealed class HostServices(IServiceProvider inner, Dictionary<Type, object> own, Dictionary<(Type, object), object> ownKeyed)
    : IServiceProvider, IKeyedServiceProvider
{
    public object? GetService(Type serviceType) =>
        own.TryGetValue(serviceType, out var service) ? service : inner.GetService(serviceType);

    public object? GetKeyedService(Type serviceType, object? serviceKey) =>
        serviceKey != null && ownKeyed.TryGetValue((serviceType, serviceKey), out var service) ? service
            : (inner as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey);

    public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
        GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException("No service " + serviceType);
}

/// <summary>A handler with no platform view: it gives the application and the window their MauiContext.</summary>
sealed class ContextHandler(IMauiContext context) : IElementHandler
{
    public object? PlatformView => null;
    public IElement? VirtualView { get; private set; }
    public IMauiContext? MauiContext { get; private set; } = context;
    public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;
    public void SetVirtualView(IElement view) => VirtualView = view;
    public void UpdateValue(string property) { }
    public void Invoke(string command, object? args) { }
    public void DisconnectHandler() => VirtualView = null;
}

sealed class PlatformApp(IServiceProvider services, IApplication application) : IPlatformApplication
{
    public IServiceProvider Services => services;
    public IApplication Application => application;
}

/// <summary>Android's named font sizes, for Device.GetNamedSize.</summary>
sealed class FontSizes : IFontNamedSizeService
{
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 10,
        NamedSize.Small => 14,
        NamedSize.Medium => 17,
        NamedSize.Large => 22,
        NamedSize.Body => 16,
        NamedSize.Header => 96,
        NamedSize.Title => 24,
        NamedSize.Subtitle => 16,
        NamedSize.Caption => 12,
        _ => typeof(Button).IsAssignableFrom(targetElementType) || typeof(Label).IsAssignableFrom(targetElementType) ? 14 : 18,
    };
}

/// <summary>What the platform views would do for the elements of the app: scroll, take focus.</summary>
static class Views
{
    static readonly ConditionalWeakTable<Element, object> hooked = new();

    public static void HookTree(Element root)
    {
        foreach (var e in Screens.Tree(root, logical: true))
            Hook(e);
    }

    public static void Hook(Element element)
    {
        if (element is not VisualElement || hooked.TryGetValue(element, out _))
            return;
        hooked.Add(element, true);
        if (element is ScrollView scrollView)
            scrollView.ScrollToRequested += (s, e) => ScrollTo(scrollView, e);
        if (element is InputView or Picker or DatePicker or TimePicker)
            ((VisualElement)element).FocusChangeRequested += (s, e) =>
            {
                SetFocus((VisualElement)element, e.Focus);
                e.Result = true;
            };
    }

    /// <summary>Sets the offset and reports the scroll finished, at once, as an unanimated scroll does.</summary>
    static void ScrollTo(ScrollView scrollView, ScrollToRequestedEventArgs e)
    {
        var position = e.Mode == ScrollToMode.Element && e.Element is VisualElement target
            ? scrollView.GetScrollPositionForElement(target, e.Position)
            : new Point(e.ScrollX, e.ScrollY);
        scrollView.SetScrolledPosition(position.X, position.Y);
        scrollView.SendScrollFinished();
    }

    static WeakReference<VisualElement>? focused;

    /// <summary>Moves the focus as Android does: the element that takes it takes it from the one that had it.</summary>
    public static void SetFocus(VisualElement element, bool focus)
    {
        if (focus)
        {
            if (focused != null && focused.TryGetTarget(out var previous) && previous != element && previous.IsFocused)
                ((IView)previous).IsFocused = false;
            focused = new WeakReference<VisualElement>(element);
        }
        if (element.IsFocused != focus)
            ((IView)element).IsFocused = focus;
    }
}

/// <summary>
/// Shows DisplayAlert and DisplayActionSheet like popups, in the driver's alert list, over the
/// page and its popups. MAUI asks for them through keyed services (AlertManager's delegate convention).
/// </summary>
sealed class AlertDisplay(List<AlertView> alerts)
{
    public Dictionary<(Type, object), object> Services()
    {
        var manager = typeof(Window).Assembly.GetType("Microsoft.Maui.Controls.Platform.AlertManager")!;
        string Key(string name) => (string)manager.GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)!.GetValue(null)!;
        return new()
        {
            [(typeof(Func<Page, AlertArguments, Task<bool>>), Key("DisplayAlertServiceKey"))] = new Func<Page, AlertArguments, Task<bool>>(Alert),
            [(typeof(Func<Page, ActionSheetArguments, Task<string>>), Key("DisplayActionSheetServiceKey"))] = new Func<Page, ActionSheetArguments, Task<string>>(ActionSheet),
        };
    }

    Task<bool> Alert(Page sender, AlertArguments arguments)
    {
        var result = new TaskCompletionSource<bool>();
        var buttons = new List<(string, object?)>();
        if (arguments.Accept != null)
            buttons.Add((arguments.Accept, true));
        if (arguments.Cancel != null)
            buttons.Add((arguments.Cancel, false));
        alerts.Add(new AlertView(alerts, arguments.Title, arguments.Message, buttons, false, r => result.TrySetResult((bool)r!)));
        return result.Task;
    }

    Task<string> ActionSheet(Page sender, ActionSheetArguments arguments)
    {
        var result = new TaskCompletionSource<string>();
        var buttons = new List<(string, object?)>();
        if (arguments.Destruction != null)
            buttons.Add((arguments.Destruction, arguments.Destruction));
        foreach (var b in arguments.Buttons ?? [])
            buttons.Add((b, b));
        if (arguments.Cancel != null)
            buttons.Add((arguments.Cancel, arguments.Cancel));
        alerts.Add(new AlertView(alerts, arguments.Title, null, buttons, arguments.Cancel, r => result.TrySetResult((string)r!)));
        return result.Task;
    }
}

/// <summary>An alert on the screen: its title, message and buttons.</summary>
sealed class AlertView : ContentView
{
    readonly List<AlertView> alerts;
    readonly Action<object?> answer;
    public Label title = new(), message = new();

    /// <summary>What the back button answers, or null when back leaves the alert open.</summary>
    public object? BackResult { get; }

    public AlertView(List<AlertView> alerts, string? titleText, string? messageText, List<(string Text, object? Result)> buttons,
        object? backResult, Action<object?> answer)
    {
        this.alerts = alerts;
        this.answer = answer;
        BackResult = backResult;
        title.Text = titleText;
        title.IsVisible = !string.IsNullOrEmpty(titleText);
        message.Text = messageText;
        message.IsVisible = !string.IsNullOrEmpty(messageText);
        var stack = new VerticalStackLayout { title, message };
        foreach (var (text, result) in buttons)
        {
            var button = new Button { Text = text };
            button.Clicked += (s, e) => Answer(result);
            stack.Add(button);
        }
        Content = stack;
    }

    public void Answer(object? result)
    {
        if (alerts.Remove(this))
            answer(result);
    }
}

static class Reflect
{
    const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    public static object? Call(object target, string method, params object?[] args) =>
        (target.GetType().GetMethod(method, All) ?? throw new MissingMethodException(target.GetType().FullName, method))
            .Invoke(target, args);

    public static object? Get(object target, string property) =>
        (target.GetType().GetProperty(property, All) ?? throw new MissingMemberException(target.GetType().FullName, property))
            .GetValue(target);
}
