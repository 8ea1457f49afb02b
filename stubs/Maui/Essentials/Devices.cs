// Stand-in for MAUI Essentials' device, display and network information: an Android phone whose state the host sets.
using MauiStubs;

namespace Microsoft.Maui.Devices
{
    public readonly record struct DevicePlatform(string Name)
    {
        public static DevicePlatform Android { get; } = new("Android");
        public static DevicePlatform iOS { get; } = new("iOS");
        public override string ToString() => Name;
    }

    public readonly record struct DeviceIdiom(string Name)
    {
        public static DeviceIdiom Phone { get; } = new("Phone");
        public override string ToString() => Name;
    }

    /// <summary>
    /// Settable here so the host can pose as another device, whereas MAUI's DeviceInfo values are
    /// read-only.
    /// </summary>
    public static class DeviceInfo
    {
        public static DevicePlatform Platform { get; set; } = DevicePlatform.Android;
        public static DeviceIdiom Idiom { get; set; } = DeviceIdiom.Phone;
        public static string VersionString { get; set; } = "14";
    }

    public readonly record struct DisplayInfo(double Width, double Height, double Density);

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo { get; set; } = new(1080, 2340, 2.75);
    }
}

namespace Microsoft.Maui.Networking
{
    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => Phone.NetworkAccess;
    }
}
