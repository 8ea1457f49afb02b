// Stand-in for Plugin.BLE's other side: the phone's Bluetooth radio and the clocks in range, which the host sets.
using System.Text;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;

namespace MauiStubs;

public static class Radio
{
    public static BluetoothState State { get; private set; } = BluetoothState.On;

    public static List<Clock> Clocks { get; } = new();

    internal static BluetoothLE Bluetooth { get; private set; } = new();

    /// <summary>A new phone's radio: on, no clock in range, nobody listening.</summary>
    public static void Reset()
    {
        State = BluetoothState.On;
        Clocks.Clear();
        Bluetooth = new();
    }

    public static void On() => Set(BluetoothState.On);

    public static void Off() => Set(BluetoothState.Off);

    /// <summary>Puts a clock in range with the given signal (dBm, negative) and the service and characteristic it exposes.</summary>
    public static Clock PutClock(string name, int rssi, Guid serviceUuid, Guid characteristicUuid)
    {
        var clock = new Clock { Name = name, Rssi = rssi, ServiceUuid = serviceUuid, CharacteristicUuid = characteristicUuid };
        Clocks.Add(clock);
        return clock;
    }

    public static void RemoveClock(Clock clock) => Clocks.Remove(clock);

    static void Set(BluetoothState state)
    {
        if (State == state)
            return;
        State = state;
        Bluetooth.RaiseStateChanged();
    }
}

public class Clock : IDevice, IService, ICharacteristic
{
    public Guid Id { get; } = Guid.NewGuid();

    public string Name { get; init; }

    /// <summary>Signal strength in dBm; the host moves the clock by setting it.</summary>
    public int Rssi { get; set; }

    public Guid ServiceUuid { get; init; }

    public Guid CharacteristicUuid { get; init; }

    /// <summary>When set, writes to the clock throw.</summary>
    public bool FailWrites { get; set; }

    public bool Connected { get; internal set; }

    /// <summary>Each value written to the clock, as UTF-8 text.</summary>
    public List<string> Received { get; } = new();

    Task<IService> IDevice.GetServiceAsync(Guid id, CancellationToken cancellationToken) =>
        Task.FromResult<IService>(id == ServiceUuid ? this : null);

    Task<ICharacteristic> IService.GetCharacteristicAsync(Guid id) =>
        Task.FromResult<ICharacteristic>(id == CharacteristicUuid ? this : null);

    async Task<int> ICharacteristic.WriteAsync(byte[] data, CancellationToken cancellationToken)
    {
        await Task.Delay(100);
        if (FailWrites || !Connected)
            throw new InvalidOperationException($"Write to {Name} failed.");
        Received.Add(Encoding.UTF8.GetString(data));
        return 0;
    }
}
