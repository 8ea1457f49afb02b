// Stand-in for Plugin.BLE: the phone's Bluetooth LE radio and adapter, over the clocks the host puts in range (MauiStubs.Radio).
using MauiStubs;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        public static IBluetoothLE Current => Radio.Bluetooth;
    }

    class BluetoothLE : IBluetoothLE
    {
        public event EventHandler<BluetoothStateChangedArgs> StateChanged;

        public BluetoothState State => Radio.State;

        public IAdapter Adapter { get; } = new Adapter();

        internal void RaiseStateChanged() =>
            MainLoop.Current.Post(_ => StateChanged?.Invoke(this, new BluetoothStateChangedArgs { NewState = Radio.State }), null);
    }

    class Adapter : IAdapter
    {
        object scan;

        public event EventHandler<DeviceEventArgs> DeviceAdvertised;

        public bool IsScanning => scan != null;

        /// <summary>
        /// deviceFilter and cancellationToken are ignored. The scan runs until
        /// StopScanningForDevicesAsync is called or Bluetooth goes off, whereas Plugin.BLE also
        /// stops a scan after the adapter's ScanTimeout.
        /// </summary>
        public Task StartScanningForDevicesAsync(ScanFilterOptions scanFilterOptions = null, Func<IDevice, bool> deviceFilter = null,
            bool allowDuplicatesKey = false, CancellationToken cancellationToken = default)
        {
            if (Radio.State != BluetoothState.On)
                return Task.FromException(new InvalidOperationException("Bluetooth is off."));
            if (IsScanning)
                return Task.CompletedTask;
            var current = scan = new object();
            var done = new TaskCompletionSource();
            MainLoop.Current.Post(async _ =>
            {
                while (scan == current && Radio.State == BluetoothState.On)
                {
                    foreach (var clock in Radio.Clocks.ToArray())
                        if (scanFilterOptions?.ServiceUuids == null || scanFilterOptions.ServiceUuids.Contains(clock.ServiceUuid))
                            DeviceAdvertised?.Invoke(this, new DeviceEventArgs { Device = clock });
                    await Task.Delay(250);
                }
                if (scan == current)
                    scan = null;
                done.SetResult();
            }, null);
            return done.Task;
        }

        public Task StopScanningForDevicesAsync()
        {
            scan = null;
            return Task.CompletedTask;
        }

        public async Task ConnectToDeviceAsync(IDevice device)
        {
            await Task.Delay(100);
            if (Radio.State != BluetoothState.On || !Radio.Clocks.Contains(device))
                throw new InvalidOperationException($"Could not connect to {device.Name}.");
            ((Clock)device).Connected = true;
        }

        public Task DisconnectDeviceAsync(IDevice device)
        {
            ((Clock)device).Connected = false;
            return Task.CompletedTask;
        }
    }
}

namespace Plugin.BLE.Abstractions
{
    public class ScanFilterOptions
    {
        public Guid[] ServiceUuids { get; set; }
    }
}

namespace Plugin.BLE.Abstractions.Contracts
{
    public enum BluetoothState { Unknown, Unavailable, Unauthorized, TurningOn, On, TurningOff, Off }

    public interface IBluetoothLE
    {
        event EventHandler<BluetoothStateChangedArgs> StateChanged;

        BluetoothState State { get; }

        IAdapter Adapter { get; }
    }

    public interface IAdapter
    {
        event EventHandler<DeviceEventArgs> DeviceAdvertised;

        bool IsScanning { get; }

        Task StartScanningForDevicesAsync(ScanFilterOptions scanFilterOptions = null, Func<IDevice, bool> deviceFilter = null,
            bool allowDuplicatesKey = false, CancellationToken cancellationToken = default);

        Task StopScanningForDevicesAsync();

        Task ConnectToDeviceAsync(IDevice device);

        Task DisconnectDeviceAsync(IDevice device);
    }

    public interface IDevice
    {
        Guid Id { get; }

        string Name { get; }

        int Rssi { get; }

        Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default);
    }

    public interface IService
    {
        Task<ICharacteristic> GetCharacteristicAsync(Guid id);
    }

    public interface ICharacteristic
    {
        Task<int> WriteAsync(byte[] data, CancellationToken cancellationToken = default);
    }
}

namespace Plugin.BLE.Abstractions.EventArgs
{
    public class BluetoothStateChangedArgs : System.EventArgs
    {
        public BluetoothState NewState { get; init; }
    }

    public class DeviceEventArgs : System.EventArgs
    {
        public IDevice Device { get; init; }
    }
}
