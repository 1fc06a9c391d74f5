// Stand-in for the Android device and MAUI's platform layer: the device services that the app
// calls (MAUI Essentials). On plain net10.0 Essentials throws for these until a platform sets
// them, which Device.Install does through their internal SetDefault/SetCurrent.
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace RentaRia.Host;

static class Device
{
    /// <summary>Sets the device services; call on the UI thread before the app starts.</summary>
    public static void Install(UiThread ui, bool tablet, string dataDir, Assembly app)
    {
        Directory.CreateDirectory(dataDir);
        SetInternal(typeof(MainThread), "SetCustomImplementation",
            new Func<bool>(() => ui.IsCurrent), new Action<Action>(ui.Post));
        SetInternal(typeof(SecureStorage), "SetDefault", new FileSecureStorage(Path.Combine(dataDir, "SecureStorage.json")));
        SetInternal(typeof(FileSystem), "SetCurrent", new HostFileSystem(dataDir));
        SetInternal(typeof(AppInfo), "SetCurrent", new HostAppInfo(app));
        SetInternal(typeof(DeviceInfo), "SetCurrent", new HostDeviceInfo(tablet));
        SetInternal(typeof(DeviceDisplay), "SetCurrent", new HostDeviceDisplay(tablet));
        SetInternal(typeof(Connectivity), "SetCurrent", new HostConnectivity());
        SetInternal(typeof(Launcher), "SetDefault", new PrintingLauncher());
    }

    static void SetInternal(Type type, string method, params object[] args)
    {
        var m = type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
            ?? throw new MissingMethodException(type.FullName, method);
        m.Invoke(null, args);
    }
}

/// <summary>SecureStorage: a JSON file in the data folder.</summary>
sealed class FileSecureStorage(string path) : ISecureStorage
{
    readonly object gate = new();

    Dictionary<string, string> Load() =>
        File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new() : new();

    void Save(Dictionary<string, string> values) => File.WriteAllText(path, JsonSerializer.Serialize(values));

    // Completes at once: the app blocks on GetAsync(...).Result on the UI thread.
    public Task<string?> GetAsync(string key)
    {
        lock (gate)
            return Task.FromResult(Load().TryGetValue(key, out var value) ? value : null);
    }

    public Task SetAsync(string key, string value)
    {
        lock (gate)
        {
            var values = Load();
            values[key] = value;
            Save(values);
        }
        return Task.CompletedTask;
    }

    public bool Remove(string key)
    {
        lock (gate)
        {
            var values = Load();
            bool removed = values.Remove(key);
            Save(values);
            return removed;
        }
    }

    public void RemoveAll()
    {
        lock (gate)
            Save(new());
    }
}

sealed class HostFileSystem(string dataDir) : IFileSystem
{
    public string AppDataDirectory => dataDir;

    public string CacheDirectory => Directory.CreateDirectory(Path.Combine(dataDir, "cache")).FullName;

    // The app package's assets are not shipped with the host.
    public Task<Stream> OpenAppPackageFileAsync(string filename) =>
        Task.FromException<Stream>(new FileNotFoundException("No app package file in the host.", filename));

    /// <summary>
    /// Gives false for every file name, while MAUI's FileSystem looks the file up in the app
    /// package.
    /// </summary>
    public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(false);
}

sealed class HostAppInfo(Assembly app) : IAppInfo
{
    public string PackageName => Name;
    public string Name => app.GetName().Name ?? "";
    public Version Version => app.GetName().Version ?? new Version(1, 0);
    public string VersionString => Version.ToString(3);
    public string BuildString => Version.Build.ToString();
    /// <summary>
    /// Always Light; MAUI's AppInfo reports the theme the system is set to.
    /// </summary>
    public AppTheme RequestedTheme => AppTheme.Light;
    public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
    /// <summary>
    /// Only prints a line; on Android this opens the app's settings screen.
    /// </summary>
    public void ShowSettingsUI() => Console.WriteLine("[settings] app settings");
}

sealed class HostDeviceInfo(bool tablet) : IDeviceInfo
{
    public string Model => tablet ? "Host tablet" : "Host phone";
    public string Manufacturer => "RentaRia host";
    public string Name => Model;
    public string VersionString => "14";
    public Version Version => new(14, 0);
    public DevicePlatform Platform => DevicePlatform.Android;
    public DeviceIdiom Idiom => tablet ? DeviceIdiom.Tablet : DeviceIdiom.Phone;
    public DeviceType DeviceType => DeviceType.Physical;
}

/// <summary>A typical phone held upright, or a typical tablet on its side (the app turns tablets to landscape).</summary>
sealed class HostDeviceDisplay(bool tablet) : IDeviceDisplay
{
    public bool KeepScreenOn { get; set; }

    public DisplayInfo MainDisplayInfo => tablet
        ? new DisplayInfo(1920, 1200, 1.5, DisplayOrientation.Landscape, DisplayRotation.Rotation90, 60)
        : new DisplayInfo(1080, 2340, 2.75, DisplayOrientation.Portrait, DisplayRotation.Rotation0, 60);

    /// <summary>
    /// Handlers are dropped, so the event never fires, unlike DeviceDisplay, which raises it when
    /// the display turns or changes.
    /// </summary>
    public event EventHandler<DisplayInfoChangedEventArgs>? MainDisplayInfoChanged { add { } remove { } }
}

/// <summary>Internet when a network interface other than loopback is up, else Local.</summary>
sealed class HostConnectivity : IConnectivity
{
    static IEnumerable<NetworkInterface> Up() =>
        NetworkInterface.GetAllNetworkInterfaces().Where(n =>
            n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);

    public NetworkAccess NetworkAccess => Up().Any() ? NetworkAccess.Internet : NetworkAccess.Local;

    public IEnumerable<ConnectionProfile> ConnectionProfiles =>
        Up().Select(n => n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ? ConnectionProfile.WiFi : ConnectionProfile.Ethernet)
            .Distinct().ToList();

    /// <summary>
    /// Never raised here, whereas MAUI's Connectivity raises it when the network changes.
    /// </summary>
    public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged { add { } remove { } }
}

/// <summary>Launcher: prints the address the app opens.</summary>
sealed class PrintingLauncher : ILauncher
{
    /// <summary>
    /// True for every address; MAUI's Launcher asks the platform whether an app can open it.
    /// </summary>
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);

    public Task<bool> OpenAsync(Uri uri)
    {
        Console.WriteLine("[open] " + uri);
        return Task.FromResult(true);
    }

    public Task<bool> OpenAsync(OpenFileRequest request)
    {
        Console.WriteLine("[open] " + request.File?.FullPath);
        return Task.FromResult(true);
    }

    public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
}
