using Microsoft.Maui.ApplicationModel;
using System.Diagnostics.CodeAnalysis;

namespace VirtualCard.Helpers;

#nullable disable annotations

/// <summary>
/// Android BLE has some assigned permissons that go outside of just anagement permissions
/// </summary>
public class BluetoothAndroidSpecificPermissionNew : Permissions.BasePlatformPermission
{
    /// <summary>
    /// Both are runtime permissions, so the user is asked for scan and connect at run time.
    /// </summary>
    public override (string androidPermission, bool isRuntime)[] RequiredPermissions =>
        [(Android.Manifest.Permission.BluetoothScan, true), (Android.Manifest.Permission.BluetoothConnect, true)];
}
