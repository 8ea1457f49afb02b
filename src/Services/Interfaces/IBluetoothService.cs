/*
 * Declares the Bluetooth contract: events for connecting and send outcomes, the Plugin.BLE adapter
 * and its state, scanning, disconnecting, and a Boost and UnBoost pair.
 */
using Plugin.BLE.Abstractions.Contracts;

namespace VirtualCard.Services.Interfaces;

public interface IBluetoothService
{
    #region Events

    public event BluetoothService.ConnectingStartedEventHandler ConnectingStarted;

    public event BluetoothService.FailureSendEventHandler FailureSend;

    /// <summary>
    /// The event is spelled SuccesSend, and subscribers must use that exact name.
    /// </summary>
    public event BluetoothService.SuccessSendEventHandler SuccesSend;

    public event BluetoothService.ErrorEventEventHandler ErrorEvent;

    #endregion

    public IBluetoothLE Bluetooth { get; }

    public BluetoothState State { get; }

    public void AddEvents();

    public void RemoveEvents();

    public Task StartScan();

    public Task StopScan();

    public Task DisconnectToDevice();

    /// <summary>
    /// Takes separate Android and iOS values, so callers supply both on every call.
    /// </summary>
    public void Boost(int androidValue, int iosValue);

    public void UnBoost();
}
