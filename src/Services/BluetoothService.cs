/*
 * Sends the card id from Settings.UserModel over Bluetooth LE to a clock that advertises
 * ServiceUuid, once the phone is close enough to it. AddEvents must run before StartScan, which
 * otherwise returns at once. Each advertisement adds an RSSI reading to that device's history in
 * devices, and the average of that history is compared with threshold, which Boost and UnBoost set
 * per platform. A send stops the scan, connects, writes, disconnects, raises SuccesSend or
 * FailureSend and scans again, while isSending drops other advertisements and scan starts.
 */
using System.Text;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using VirtualCard.Helpers;
using VirtualCard.Models;
using VirtualCard.Services.Interfaces;

namespace VirtualCard.Services;

public class BluetoothService : IBluetoothService
{
    /// <summary>The service that the company's clocks advertise.</summary>
    public static readonly Guid ServiceUuid = Guid.Parse("6e400001-b5a3-f393-e0a9-e50e24dcca9e");

    /// <summary>The characteristic of that service that takes the card id.</summary>
    public static readonly Guid CharacteristicUuid = Guid.Parse("6e400002-b5a3-f393-e0a9-e50e24dcca9e");

    const int AndroidBaseValue = -55;
    const int IosBaseValue = -50;
    const int ValuesCount = 4;

    public delegate void ConnectingStartedEventHandler(object sender, EventArgs e);
    public delegate void FailureSendEventHandler(object sender, EventArgs e);
    public delegate void SuccessSendEventHandler(object sender, EventArgs e);
    public delegate void ErrorEventEventHandler(object sender, EventArgs e);

    public event ConnectingStartedEventHandler ConnectingStarted;
    public event FailureSendEventHandler FailureSend;
    public event SuccessSendEventHandler SuccesSend;
    public event ErrorEventEventHandler ErrorEvent;

    readonly List<DeviceModel> devices = new();
    IDevice connectedDevice;
    /// <summary>
    /// Id of the clock most recently tried, whether the send worked or not. It blocks another send
    /// to that clock until its average falls to the threshold.
    /// </summary>
    Guid lastDeviceId;
    bool isActive;
    bool isSending;
    int threshold;

    public BluetoothService()
    {
        UnBoost();
    }

    public IBluetoothLE Bluetooth => CrossBluetoothLE.Current;

    public BluetoothState State => Bluetooth.State;

    IAdapter Adapter => Bluetooth.Adapter;

    public void AddEvents()
    {
        // The guard keeps the handler from being subscribed twice, which would run each
        // advertisement through it twice.
        if (isActive)
            return;
        isActive = true;
        Adapter.DeviceAdvertised += Adapter_DeviceAdvertised;
    }

    public void RemoveEvents()
    {
        isActive = false;
        Adapter.DeviceAdvertised -= Adapter_DeviceAdvertised;
    }

    public async Task StartScan()
    {
        if (!isActive || isSending)
            return;
        try
        {
            // allowDuplicatesKey asks for repeated advertisements from the same clock, so its RSSI
            // history keeps moving.
            await Adapter.StartScanningForDevicesAsync(new ScanFilterOptions { ServiceUuids = new[] { ServiceUuid } }, allowDuplicatesKey: true);
        }
        catch
        {
            ErrorEvent?.Invoke(this, EventArgs.Empty);
        }
    }

    public async Task StopScan()
    {
        devices.Clear();
        await Adapter.StopScanningForDevicesAsync();
    }

    public async Task DisconnectToDevice()
    {
        if (connectedDevice == null)
            return;
        // The field is cleared before the await, so a second call made meanwhile returns at once.
        var device = connectedDevice;
        connectedDevice = null;
        await Adapter.DisconnectDeviceAsync(device);
    }

    public void Boost(int androidValue, int iosValue)
    {
        // Less negative values need a stronger signal. With -55 an average of -60 is too weak;
        // with -65 it passes.
        threshold = DeviceInfo.Platform == DevicePlatform.Android ? androidValue : iosValue;
    }

    public void UnBoost()
    {
        Boost(AndroidBaseValue, IosBaseValue);
    }

    async void Adapter_DeviceAdvertised(object sender, DeviceEventArgs e)
    {
        if (isSending)
            return;
        var model = devices.FirstOrDefault(d => d.Device.Id == e.Device.Id);
        if (model == null)
            devices.Add(model = new DeviceModel { Device = e.Device });
        // Worked example on Android with threshold -55: readings -62, -58, -52 and -48 average
        // -55, which is not above the threshold, so nothing is sent. A fifth reading of -44 pushes
        // out -62 and gives -50.5, which triggers a send. A first reading alone is averaged as
        // itself.
        model.Values.Add(e.Device.Rssi);
        if (model.Values.Count > ValuesCount)
            model.Values.RemoveAt(0);

        // The clock just tried is tried again only once the phone has left its range.
        if (model.Values.Average() <= threshold)
        {
            if (model.Device.Id == lastDeviceId)
                lastDeviceId = Guid.Empty;
            return;
        }
        if (model.Device.Id == lastDeviceId)
            return;

        // Both fields are set before the first await. Advertisements raised during the send then
        // return at the top, and the same clock is not retried when scanning resumes.
        isSending = true;
        lastDeviceId = model.Device.Id;
        ConnectingStarted?.Invoke(this, EventArgs.Empty);
        await StopScan();
        var sent = false;
        try
        {
            connectedDevice = model.Device;
            await Adapter.ConnectToDeviceAsync(connectedDevice);
            var service = await connectedDevice.GetServiceAsync(ServiceUuid);
            var characteristic = await service.GetCharacteristicAsync(CharacteristicUuid);
            await characteristic.WriteAsync(Encoding.UTF8.GetBytes(Settings.UserModel.IdCard));
            sent = true;
        }
        catch
        {
        }
        // The device is disconnected after success and failure alike. isSending must be false
        // before StartScan, which otherwise returns without scanning.
        await DisconnectToDevice();
        isSending = false;
        if (sent)
            SuccesSend?.Invoke(this, EventArgs.Empty);
        else
            FailureSend?.Invoke(this, EventArgs.Empty);
        await StartScan();
    }
}
