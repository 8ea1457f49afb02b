/*
 * Requests Android runtime permissions and, when they are refused, explains why through an alert
 * on the current page. RequestPermissions chooses which permission to ask for by Android version
 * and hands it to RequestPermission. That method checks the status, asks the system, and on
 * refusal shows either a rationale alert or an offer to open app settings. The reason passed in
 * selects the alert texts, kept in two static fields that are rewritten on every call not already
 * granted.
 */
using AndroidX.Core.App;
using static Microsoft.Maui.ApplicationModel.Permissions;
using Texts = VirtualCard.Resources.Texts;

namespace VirtualCard.Helpers;

public static class PermissionsHelper
{
    /// <summary>
    /// Text for the alert that offers to open settings, set per call from the reason.
    /// </summary>
    private static string DialogText;

    /// <summary>
    /// Text for the plain alert shown when Android says a rationale should be shown.
    /// </summary>
    private static string RationaleText;
    public static async Task<bool> RequestPermissions()
    {
        // Android 12 (API level 31) added dedicated Bluetooth permissions; older versions need
        // location access for Bluetooth scanning.
        return
            OperatingSystem.IsAndroidVersionAtLeast(31)
                    ? await RequestPermission<BluetoothAndroidSpecificPermissionNew>(Enums.PermissionReasons.Bluetooth)
                    : await RequestPermission<LocationWhenInUse>(Enums.PermissionReasons.LocationBluetooth);
    }

    public static async Task<bool> RequestPermission<TPermission>(Enums.PermissionReasons reason) where TPermission : BasePermission, new()
    {
        var status = await CheckStatusAsync<TPermission>();
        // An already granted permission returns at once, so no prompt or alert appears.
        if (status is PermissionStatus.Granted)
        {
            return true;
        }

        // Location and any other reason fall to the default, leaving both texts empty.
        switch (reason)
        {
            case Enums.PermissionReasons.LocationBluetooth:
                DialogText = Texts.Texts.Permissions_LocationDenied_BLE;
                RationaleText = Texts.Texts.Permissions_LocationDenied_GoSettingsText;
                break;
            case Enums.PermissionReasons.Bluetooth:
                DialogText = Texts.Texts.Permissions_BleDenied;
                RationaleText = Texts.Texts.Permissions_BleDenied_GoSettingsText;
                break;
            default:
                DialogText = string.Empty;
                RationaleText = string.Empty;
                break;
        }

        // Shows the system permission prompt and waits for the user's answer.
        var requestStatus = await RequestAsync<TPermission>();

        if (requestStatus == PermissionStatus.Granted)
        {
            return true;
        }

        // Denied or Restricted, let's ask the user to go to the settings
        if (ShouldShowRationale<TPermission>())
        {
            // Only an informational alert is shown here, and false is returned without offering
            // settings.
            await Settings.CurrentPage.DisplayAlert(
            Texts.Texts.Permissions_Denied_Title,
            RationaleText,
            "Ok");

            return false;
        }

        // DisplayAlert returns true when the settings button is chosen and false for Cancel.
        var result = await Settings.CurrentPage.DisplayAlert(Texts.Texts.Permissions_Denied_Title, DialogText, Texts.Texts.Permissions_Denied_GoSettingsButton, "Cancel");

        if (result)
        {
            // Opening settings does not wait for a new choice, so this call still returns false.
            AppInfo.ShowSettingsUI();
        }

        return false;
    }

    public static void RequestNfcPermissions()
    {
        try
        {
            // Uses request code 1; any exception is caught and ignored, so the caller gets neither
            // a result nor an error.
            ActivityCompat.RequestPermissions(Microsoft.Maui.ApplicationModel.Platform.CurrentActivity,
            [Android.Manifest.Permission.Nfc], 1);
        }
        catch (Exception ex)
        {
        }
    }
}
