// Stand-in for the Android device and MAUI's platform layer: the driver that starts the app as
// MainApplication does and plays a user's taps and typing on it. Program.cs reads its commands
// from standard input; tests can call it directly.
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Animations;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;

namespace RentaRia.Host;

/// <summary>Runs the app on a UI thread of its own and plays commands on it, one at a time.</summary>
public sealed class Driver : IDisposable
{
    readonly UiThread ui = new();
    readonly List<AlertView> alerts = new();
    readonly MessageWriter messages = new();
    readonly TextWriter originalOut = Console.Out;
    Window window = null!;
    IReadOnlyList<Popup> lastPopups = [];

    /// <summary>How long the UI thread must stay quiet before a command counts as done.</summary>
    public int SettleMilliseconds { get; set; } = 300;

    /// <summary>How long a quiet UI thread waits for thread-pool work that started during the command.</summary>
    public int BackgroundGraceMilliseconds { get; set; } = 5000;

    /// <summary>The longest a command waits for the app to become idle.</summary>
    public int IdleCapMilliseconds { get; set; } = 15000;

    /// <summary>The app's window; use on the UI thread (see Invoke).</summary>
    public Window Window => window;

    Driver() { }

    /// <summary>
    /// Starts the app as MainApplication does on a phone or a tablet, with dataDir as its data
    /// folder, and waits until it is idle. Console output is collected from now on and handed
    /// back by Run and Messages.
    /// </summary>
    public static Driver Start(bool tablet, string dataDir)
    {
        var driver = new Driver();
        Console.SetOut(driver.messages);
        driver.ui.Crashed = e => Console.WriteLine("[crash] " + e);
        driver.ui.AfterItem = driver.AfterItem;
        int baseline = BusyWorkers();
        driver.ui.Invoke(() => driver.Boot(tablet, Path.GetFullPath(dataDir)));
        driver.WaitIdle(baseline);
        return driver;
    }

    void Boot(bool tablet, string dataDir)
    {
        // The UI thread, as Android's main looper.
        var dispatcher = new UiDispatcher(ui);
        var dispatcherProvider = new UiDispatcherProvider(ui, dispatcher);
        DispatcherProvider.SetCurrent(dispatcherProvider);
        Device.Install(ui, tablet, dataDir, typeof(MauiProgram).Assembly);
        DependencyService.RegisterSingleton<IFontNamedSizeService>(new FontSizes());

        // MainApplication.CreateMauiApp, then the application and its window.
        var mauiApp = MauiProgram.CreateMauiApp();
        var ticker = new UiTicker(ui);
        var services = new HostServices(mauiApp.Services, new()
        {
            [typeof(IDispatcher)] = dispatcher,
            [typeof(IDispatcherProvider)] = dispatcherProvider,
            [typeof(ITicker)] = ticker,
            [typeof(IAnimationManager)] = new AnimationManager(ticker),
        }, new AlertDisplay(alerts).Services());
        var context = new MauiContext(services);
        var application = services.GetRequiredService<IApplication>();
        IPlatformApplication.Current = new PlatformApp(services, application);
        var app = (Application)application;
        app.Handler = new ContextHandler(context);
        app.DescendantAdded += (s, e) => Views.Hook(e.Element);
        // Pages that appear are on the screen: their alerts are shown from now on.
        app.PageAppearing += (s, page) => page.IsPlatformEnabled = true;

        window = (Window)application.CreateWindow(new ActivationState(context));
        window.Handler = new ContextHandler(context);
        alertManager = Reflect.Get(window, "AlertManager")!;
        SubscribeAlerts();
        // MAUI drops the alert subscription when the window's page changes (MainPage = ...).
        window.PropertyChanged += (s, e) =>
        {
            if (e.PropertyName == nameof(Window.Page))
                SubscribeAlerts();
        };
        Views.HookTree(window);
        ((IWindow)window).Created();
        ((IWindow)window).Resumed();
        ((IWindow)window).Activated();
    }

    object alertManager = null!;

    void SubscribeAlerts()
    {
        if (Reflect.Get(alertManager, "Subscription") == null)
            Reflect.Call(alertManager, "Subscribe");
    }

    void AfterItem()
    {
        SubscribeAlerts();
        // A popup's own views join the visual tree only when it is shown.
        var popups = Popup.OpenPopups;
        if (popups.Count > 0 && !popups.SequenceEqual(lastPopups))
            foreach (var popup in popups)
                Views.HookTree(popup);
        lastPopups = popups.ToList();
        // A page that was pushed without appearing (e.g. under a modal page) still gets its alerts.
        if (Screens.TopPage(window) is Page { IsPlatformEnabled: false } top)
            top.IsPlatformEnabled = true;
    }

    /// <summary>Runs f on the UI thread and returns its result (for tests that look at the app's objects).</summary>
    public T Invoke<T>(Func<T> f) => ui.Invoke(f);

    /// <summary>Runs one command, waits until the app is idle, and returns what was printed and the screen.</summary>
    public string Run(string command)
    {
        command = command.Trim();
        int baseline = BusyWorkers();
        if (command.Length > 0)
        {
            try
            {
                ui.Invoke(() => Execute(command));
            }
            catch (CommandException e)
            {
                Console.WriteLine("[error] " + e.Message);
            }
            catch (Exception e)
            {
                // The app's own handler threw while the command ran it.
                Console.WriteLine("[crash] " + (e is TargetInvocationException { InnerException: { } inner } ? inner : e));
            }
        }
        WaitIdle(baseline);
        return Messages() + Screen();
    }

    /// <summary>The screen as it is now.</summary>
    public string Screen() => ui.Invoke(() => Screens.Print(window, alerts));

    /// <summary>What the app and the host printed since the last call.</summary>
    public string Messages() => messages.Take();

    void Execute(string command)
    {
        var space = command.IndexOf(' ');
        var verb = space < 0 ? command : command[..space];
        var rest = space < 0 ? "" : command[(space + 1)..].Trim();
        switch (verb)
        {
            case "tap": Tap(rest); break;
            case "type": Type(rest); break;
            case "enter": Enter(rest); break;
            case "date": Date(rest); break;
            case "back": Back(); break;
            case "screen": break;
            case "wait":
                if (!double.TryParse(rest, CultureInfo.InvariantCulture, out var seconds))
                    throw new CommandException("wait N: N seconds");
                // The UI thread keeps running while the command thread sleeps.
                pendingWait = TimeSpan.FromSeconds(seconds);
                break;
            case "quit": break;
            default: throw new CommandException("unknown command: " + command);
        }
    }

    TimeSpan pendingWait;

    void WaitIdle(int? baseline = null)
    {
        if (pendingWait > TimeSpan.Zero)
        {
            Thread.Sleep(pendingWait);
            pendingWait = TimeSpan.Zero;
        }
        int busyBefore = baseline ?? BusyWorkers();
        var start = Environment.TickCount64;
        while (Environment.TickCount64 - start < IdleCapMilliseconds)
        {
            // Quiet, and no background work that the app may be waiting for. Background work
            // that outlives the grace time is taken for a listener that never ends.
            if (ui.IsQuietFor(SettleMilliseconds)
                && (BusyWorkers() <= busyBefore || ui.IsQuietFor(BackgroundGraceMilliseconds)))
                return;
            Thread.Sleep(20);
        }
        Console.WriteLine($"[busy] the app was still working after {IdleCapMilliseconds / 1000} s");
    }

    // Thread-pool threads running work now: background work that the app awaits keeps one busy.
    static int BusyWorkers()
    {
        ThreadPool.GetMaxThreads(out int max, out _);
        ThreadPool.GetAvailableThreads(out int available, out _);
        return max - available;
    }

    // --- commands -------------------------------------------------------------------------

    static readonly Regex Nth = new(@"^(.*?)\s+@(\d+)$");

    /// <summary>The visible elements that `#name` or a text names, in the top layer alone: an open alert or popup takes every touch.</summary>
    List<Target> Find(string spec, out string what)
    {
        int n = 0;
        if (Nth.Match(spec) is { Success: true } m)
        {
            spec = m.Groups[1].Value;
            n = int.Parse(m.Groups[2].Value) - 1;
        }
        what = spec;
        var targets = Screens.Targets(Screens.Layers(window, alerts).Take(1).ToList());
        List<Target> found;
        if (spec.StartsWith('#'))
            found = targets.Where(t => t.Name == spec[1..]).ToList();
        else
        {
            var text = Screens.Normalize(spec);
            found = targets.Where(t => t.Text == text).ToList();
            if (found.Count == 0)
                found = targets.Where(t => t.Text.Contains(text, StringComparison.OrdinalIgnoreCase)).ToList();
        }
        if (n > 0)
            found = found.Skip(n).ToList();
        return found;
    }

    Element One(string spec)
    {
        var found = Find(spec, out var what);
        if (found.Count == 0)
            throw new CommandException("nothing visible on the screen matches " + what);
        return found[0].Element;
    }

    void Tap(string spec)
    {
        if (spec.Length == 0)
            throw new CommandException("tap #name or tap text [@N]");
        var found = Find(spec, out var what);
        if (found.Count == 0)
            throw new CommandException("nothing visible on the screen matches " + what);
        // The first match that a finger can tap: itself, or the tappable view around or under it.
        Element? target = null;
        foreach (var candidate in found)
            if ((target = Screens.Tapped(candidate.Element, candidate.Layer.Root)) != null)
                break;
        if (target == null)
            throw new CommandException(what + " can't be tapped");
        if (Screens.Blocked(target) is string why)
            throw new CommandException(what + " is " + why);
        TapOn(target);
    }

    static void TapOn(Element target)
    {
        switch (target)
        {
            case Button button:
                button.SendPressed();
                button.SendReleased();
                button.SendClicked();
                break;
            case ImageButton imageButton:
                imageButton.SendPressed();
                imageButton.SendReleased();
                imageButton.SendClicked();
                break;
            case ToolbarItem item:
                ((IMenuItemController)item).Activate();
                break;
            case CheckBox checkBox:
                checkBox.IsChecked = !checkBox.IsChecked;
                break;
            case RadioButton radio:
                radio.IsChecked = true;
                break;
            case InputView input:
                Views.SetFocus(input, true);
                break;
            case View view:
                foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                    Reflect.Call(tap, "SendTapped", view, null);
                break;
        }
    }

    void Type(string rest)
    {
        var space = rest.IndexOf(' ');
        var spec = space < 0 ? rest : rest[..space];
        var text = space < 0 ? "" : rest[(space + 1)..];
        if (!spec.StartsWith('#'))
            throw new CommandException("type #name text");
        if (One(spec) is not InputView input)
            throw new CommandException(spec + " is not a text field");
        if (Screens.Blocked(input) is string why)
            throw new CommandException(spec + " is " + why);
        if (input.IsReadOnly)
            throw new CommandException(spec + " is read-only");
        Views.SetFocus(input, true);
        input.Text = text;
    }

    void Enter(string spec)
    {
        if (One(spec) is not Entry entry)
            throw new CommandException(spec + " is not an Entry");
        if (Screens.Blocked(entry) is string why)
            throw new CommandException(spec + " is " + why);
        entry.SendCompleted();
    }

    void Date(string rest)
    {
        var parts = rest.Split(' ', 2, StringSplitOptions.TrimEntries);
        if (parts.Length != 2 || !DateTime.TryParseExact(parts[1], "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
            throw new CommandException("date #name dd.MM.yyyy");
        if (One(parts[0]) is not DatePicker picker)
            throw new CommandException(parts[0] + " is not a DatePicker");
        if (Screens.Blocked(picker) is string why)
            throw new CommandException(parts[0] + " is " + why);
        picker.Date = date;
    }

    /// <summary>The hardware back button: closes an alert or a dismissable popup, else goes to the window.</summary>
    void Back()
    {
        if (alerts.Count > 0)
        {
            var alert = alerts[^1];
            if (alert.BackResult != null)
                alert.Answer(alert.BackResult);
            return;
        }
        if (Popup.OpenPopups.Count > 0)
        {
            var popup = Popup.OpenPopups[^1];
            if (popup.CanBeDismissedByTappingOutsideOfPopup)
                popup.Close();
            return;
        }
        if (!((IWindow)window).BackButtonClicked())
            Console.WriteLine("[back] the app did not handle it: Android would close the app's screen");
    }

    /// <summary>Closes the app's screen as Android does when the activity finishes, and stops the UI thread.</summary>
    public void Dispose()
    {
        try
        {
            ui.Invoke(() =>
            {
                alerts.Clear();
                ((IWindow)window).Deactivated();
                ((IWindow)window).Stopped();
                ((IWindow)window).Destroying();
            });
            WaitIdle();
        }
        catch (Exception e)
        {
            Console.WriteLine("[crash] " + e);
        }
        ui.Dispose();
        Console.SetOut(originalOut);
    }

    sealed class CommandException(string message) : Exception(message);

    /// <summary>Collects what is written to the console until it is taken.</summary>
    sealed class MessageWriter : TextWriter
    {
        readonly StringBuilder text = new();
        public override Encoding Encoding => Encoding.UTF8;

        public override void Write(char value)
        {
            lock (text) text.Append(value);
        }

        public override void Write(string? value)
        {
            lock (text) text.Append(value);
        }

        public string Take()
        {
            lock (text)
            {
                var s = text.ToString();
                text.Clear();
                return s;
            }
        }
    }
}
