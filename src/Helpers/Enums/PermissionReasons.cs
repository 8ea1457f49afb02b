/*
 * Reasons passed to PermissionsHelper.RequestPermission to pick its denial texts; Location has no
 * case there.
 */
namespace VirtualCard.Helpers.Enums;

public enum PermissionReasons
{
    Location,
    LocationBluetooth,
    Bluetooth,
}
