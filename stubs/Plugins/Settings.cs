// Stand-in for Xam.Plugins.Settings (not served by the package registry). The app only names the
// type, in Global._sAppSettings; its settings live in SecureStorage.
namespace Plugin.Settings.Abstractions
{
    public interface ISettings { }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static Abstractions.ISettings Current { get; } = new Settings();

        class Settings : Abstractions.ISettings { }
    }
}
