// Stand-in for Microsoft.Maui.Essentials (its net10.0 build throws here): MainThread, DeviceInfo, DeviceDisplay, Connectivity, FileSystem, Permissions, HostSettings (Platform.CurrentActivity lives in stubs/Plugins).
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Networking;

namespace Microsoft.Maui.Hosting
{
    public static class HostSettings
    {
        public static string AppDataDirectory { get; set; } = Environment.GetEnvironmentVariable("TANGO_APPDATA")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "Tango");
        public static string PackageDirectory { get; set; } = AppContext.BaseDirectory;
        // TANGO_PLATFORM=iOS plays an iPhone (the platform the app's own rules read); anything else plays Android.
        public static DevicePlatform Platform { get; set; } = string.Equals(Environment.GetEnvironmentVariable("TANGO_PLATFORM"), "iOS", StringComparison.OrdinalIgnoreCase)
            ? DevicePlatform.iOS : DevicePlatform.Android;
        // TANGO_IDIOM=Tablet plays a tablet (e.g. the Kanji grid's tablet page); anything else plays a phone.
        public static DeviceIdiom Idiom { get; set; } = string.Equals(Environment.GetEnvironmentVariable("TANGO_IDIOM"), "Tablet", StringComparison.OrdinalIgnoreCase)
            ? DeviceIdiom.Tablet : DeviceIdiom.Phone;
        public static double ScreenWidth { get; set; } = 411;
        public static double ScreenHeight { get; set; } = 823;
        public static double Density { get; set; } = 2.625;
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    public static class MainThread
    {
        // As Essentials does: called on the main thread, the action runs at once; from any other thread it is posted.
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (UiLoop.IsUiThread)
            {
                action();
            }
            else
            {
                UiLoop.Post(action);
            }
        }
    }

    /// <summary>
    /// Empty in this stub, whereas MAUI's Permissions has CheckStatusAsync, RequestAsync and the
    /// permission classes.
    /// </summary>
    public static class Permissions
    {
    }
}

namespace Microsoft.Maui.Devices
{
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;

        DevicePlatform(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Only Android and iOS exist here, whereas MAUI's DevicePlatform also has others, such as
        /// WinUI and MacCatalyst, and a Create method.
        /// </summary>
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public bool Equals(DevicePlatform other) => string.Equals(name, other.name, StringComparison.Ordinal);
        public override bool Equals(object obj) => obj is DevicePlatform p && Equals(p);
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
        public override string ToString() => name ?? "";
        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public readonly struct DeviceIdiom : IEquatable<DeviceIdiom>
    {
        readonly string name;

        DeviceIdiom(string name)
        {
            this.name = name;
        }

        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");
        public static DeviceIdiom Tablet { get; } = new DeviceIdiom("Tablet");

        public bool Equals(DeviceIdiom other) => string.Equals(name, other.name, StringComparison.Ordinal);
        public override bool Equals(object obj) => obj is DeviceIdiom i && Equals(i);
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
        public override string ToString() => name ?? "";
        public static bool operator ==(DeviceIdiom left, DeviceIdiom right) => left.Equals(right);
        public static bool operator !=(DeviceIdiom left, DeviceIdiom right) => !left.Equals(right);
    }

    public enum DeviceType
    {
        Unknown,
        Physical,
        Virtual
    }

    public interface IDeviceInfo
    {
        string Model { get; }
        string Manufacturer { get; }
        string Name { get; }
        DevicePlatform Platform { get; }
        DeviceIdiom Idiom { get; }
        DeviceType DeviceType { get; }
    }

    sealed class HostDeviceInfo : IDeviceInfo
    {
        /// <summary>
        /// These are fixed strings and the host machine's name instead of what the device reports,
        /// and DeviceType is always Virtual, where MAUI reports Physical on a real phone.
        /// </summary>
        public string Model => "Tango text screen";
        public string Manufacturer => "Tango";
        public string Name => Environment.MachineName;
        public DevicePlatform Platform => Hosting.HostSettings.Platform;
        public DeviceIdiom Idiom => Hosting.HostSettings.Idiom;
        public DeviceType DeviceType => DeviceType.Virtual;
    }

    public static class DeviceInfo
    {
        public static IDeviceInfo Current { get; } = new HostDeviceInfo();
        public static string Manufacturer => Current.Manufacturer;
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>
        /// Built from the fixed HostSettings values, not a real display, and without the
        /// orientation, rotation and refresh rate that MAUI's DisplayInfo has; the defaults give
        /// 411 × 2.625 = 1078.875 by 823 × 2.625 = 2160.375 pixels.
        /// </summary>
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(Hosting.HostSettings.ScreenWidth * Hosting.HostSettings.Density,
            Hosting.HostSettings.ScreenHeight * Hosting.HostSettings.Density, Hosting.HostSettings.Density);
    }
}

namespace Microsoft.Maui.Networking
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public interface IConnectivity
    {
        NetworkAccess NetworkAccess { get; }
    }

    sealed class HostConnectivity : IConnectivity
    {
        public NetworkAccess NetworkAccess => Hosting.HostSettings.NetworkAccess;
    }

    public static class Connectivity
    {
        public static IConnectivity Current { get; } = new HostConnectivity();
    }
}

namespace Microsoft.Maui.Storage
{
    public interface IFileSystem
    {
        string AppDataDirectory { get; }
        Task<Stream> OpenAppPackageFileAsync(string filename);
        Task<bool> AppPackageFileExistsAsync(string filename);
    }

    sealed class HostFileSystem : IFileSystem
    {
        public string AppDataDirectory => Directory.CreateDirectory(Hosting.HostSettings.AppDataDirectory).FullName;

        static string PackagePath(string filename) => Path.Combine(Hosting.HostSettings.PackageDirectory, filename.Replace('\\', '/'));

        public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(PackagePath(filename)));

        public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(PackagePath(filename)));
    }

    public static class FileSystem
    {
        public static IFileSystem Current { get; } = new HostFileSystem();
    }
}
