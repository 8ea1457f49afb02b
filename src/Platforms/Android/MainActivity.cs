/*
 * Android launcher activity, locked to portrait. It points the fingerprint plugin at itself and
 * scans NFC tags while it is in the foreground. The adapter is fetched once in OnCreate, put into
 * reader mode in OnResume and released in OnPause. Tags go to a CallBack instance rather than
 * through intents.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Nfc;
using Android.OS;
using Android.Runtime;
using Plugin.Fingerprint;
using VirtualCard.Platforms.Android.Classes;

namespace VirtualCard
{
    [Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : MauiAppCompatActivity
    {
        private NfcAdapter nfcAdapter;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            CrossFingerprint.SetCurrentActivityResolver(() => this);
            // GetDefaultAdapter returns null on devices without NFC, hence the null-conditional
            // calls below.
            nfcAdapter = NfcAdapter.GetDefaultAdapter(this);
        }
        protected override void OnPause()
        {
            base.OnPause();

            nfcAdapter?.DisableReaderMode(this);
        }
        protected override void OnResume()
        {
            base.OnResume();

            // Reader mode covers every listed tag technology, skips the NDEF check and mutes the
            // platform sound.
            nfcAdapter?.EnableReaderMode(this, new CallBack(), NfcReaderFlags.NfcA | NfcReaderFlags.NfcB | NfcReaderFlags.NfcF | NfcReaderFlags.NfcV | NfcReaderFlags.NfcBarcode | NfcReaderFlags.NoPlatformSounds | NfcReaderFlags.SkipNdefCheck, null);
        }
        protected override void OnNewIntent(Intent intent)
        {
            // Tag-discovered intents are dropped before they reach the base activity.
            if (NfcAdapter.ActionTagDiscovered.Equals(intent.Action)) return;

            base.OnNewIntent(intent);
        }
    }
}
