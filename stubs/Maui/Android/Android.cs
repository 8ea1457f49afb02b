// Stand-in for the Android (Xamarin.Android / .NET for Android) and MAUI Android host types that MainActivity,
// MainApplication, CallBack, PermissionsHelper and BluetoothAndroidSpecificPermission use. The host plays the
// Android framework: it creates the application and the activity and calls their lifecycle (Perform*).
using Android.App;
using Android.Content;
using Android.Nfc;
using Android.OS;
using Android.Runtime;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;

namespace Java.Lang
{
    public class Object { }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object { }

    public class Intent(string action) : Java.Lang.Object
    {
        public string Action { get; } = action;
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400, SmallestScreenSize = 0x800, Density = 0x1000 }

    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    public class Activity : Context
    {
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnNewIntent(Intent intent) { }

        // The framework's entry points into the activity's lifecycle.
        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        public void PerformResume() => OnResume();
        public void PerformPause() => OnPause();
        public void PerformNewIntent(Intent intent) => OnNewIntent(intent);
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
            public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
            public const string Nfc = "android.permission.NFC";
        }
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        /// <summary>
        /// Does nothing in this stub. On Android this call shows the permission dialog and later
        /// reports the result to the activity's OnRequestPermissionsResult.
        /// </summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) { }
    }
}

namespace Android.Nfc
{
    [Flags]
    public enum NfcReaderFlags { NfcA = 1, NfcB = 2, NfcF = 4, NfcV = 8, NfcBarcode = 16, SkipNdefCheck = 128, NoPlatformSounds = 256 }

    public class Tag : Java.Lang.Object { }

    /// <summary>The phone's NFC reader: while reader mode is on, a tag held to the phone goes to its callback,
    /// else Android hands the activity an intent.</summary>
    public class NfcAdapter : Java.Lang.Object
    {
        public const string ActionTagDiscovered = "android.nfc.action.TAG_DISCOVERED";

        public static NfcAdapter Default { get; } = new();

        IReaderCallback callback;
        Activity activity;

        public interface IReaderCallback
        {
            void OnTagDiscovered(Tag tag);
        }

        /// <summary>
        /// Always returns the shared adapter and records the activity for HoldTag. Android returns
        /// null on a device without NFC.
        /// </summary>
        public static NfcAdapter GetDefaultAdapter(Context context)
        {
            Default.activity = context as Activity;
            return Default;
        }

        /// <summary>
        /// Only stores the callback, and the flags and extras are ignored. On Android the reader
        /// polls only the tag technologies that the flags name.
        /// </summary>
        public void EnableReaderMode(Activity activity, IReaderCallback callback, NfcReaderFlags flags, Bundle extras) => this.callback = callback;

        public void DisableReaderMode(Activity activity) => callback = null;

        /// <summary>The host holds a tag to the phone.</summary>
        public void HoldTag()
        {
            if (callback != null)
                callback.OnTagDiscovered(new Tag());
            else
                activity?.PerformNewIntent(new Intent(ActionTagDiscovered));
        }
    }
}

namespace Microsoft.Maui
{
    public abstract class MauiApplication : Context, IPlatformApplication
    {
        protected MauiApplication(IntPtr handle, JniHandleOwnership ownership) { }

        protected abstract MauiApp CreateMauiApp();

        public IServiceProvider Services { get; private set; }

        public IApplication Application { get; private set; }

        public virtual void OnCreate()
        {
            Services = CreateMauiApp().Services;
            IPlatformApplication.Current = this;
            Application = Services.GetRequiredService<IApplication>();
        }
    }

    public class MauiAppCompatActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            ApplicationModel.Platform.CurrentActivity = this;
            ((Controls.Application)IPlatformApplication.Current.Application).Show();
        }
    }
}
