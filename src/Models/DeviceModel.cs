/*
 * Pairs a Bluetooth LE device with a list of integers that starts empty.
 */
using Plugin.BLE.Abstractions.Contracts;

namespace VirtualCard.Models;

public class DeviceModel
{
    public IDevice Device { get; set; }

    public List<int> Values { get; set; } = new();
}
