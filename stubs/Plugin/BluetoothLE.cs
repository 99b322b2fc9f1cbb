// Stand-in for Plugin.BluetoothLE, which no registry here serves: the phone's radio and the
// sensors around it, simulated. A test or the phone program sets the sensors; every value the app
// reads comes from them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;

namespace Plugin.BluetoothLE
{
    /// <summary>
    /// A simulated peripheral. A characteristic whose value is null refuses to be read.
    /// </summary>
    public record SimulatedSensor(Guid Uuid, string Name, byte[] ManufacturerData, Dictionary<(Guid service, Guid characteristic), byte[]> Characteristics, bool OutOfRange = false)
    {
        public Guid[] ServiceUuids => Characteristics.Keys.Select(k => k.service).Distinct().ToArray();
    }

    public static class CrossBleAdapter
    {
        public static BleAdapter Current { get; } = new BleAdapter();
    }

    public class BleAdapter
    {
        private static readonly TimeSpan AdvertisingInterval = TimeSpan.FromSeconds(1);

        /// <summary>
        /// The sensors around the phone; replacing the list changes what later calls see.
        /// </summary>
        public IReadOnlyList<SimulatedSensor> Sensors { get; set; } = new SimulatedSensor[0];

        internal SimulatedSensor Find(Guid uuid) => Sensors.FirstOrDefault(s => s.Uuid == uuid);

        /// <summary>
        /// Each sensor in range advertises once a second until the scan is disposed.
        /// </summary>
        public IObservable<IScanResult> ScanExtra(object config = null, bool restart = false) =>
            Observable.Timer(TimeSpan.Zero, AdvertisingInterval)
                .SelectMany(_ => Android.SimulatedPhone.BluetoothOn
                    ? Sensors.Where(s => !s.OutOfRange).Select(s => (IScanResult)new ScanResult(new Device(this, s.Uuid), s)).ToArray()
                    : throw new BleException("Bluetooth adapter is off"));

        /// <summary>
        /// A sensor the phone knows by its id; none for an unknown id.
        /// </summary>
        public IObservable<IDevice> GetKnownDevice(Guid uuid) =>
            Find(uuid) == null ? Observable.Empty<IDevice>() : Observable.Return<IDevice>(new Device(this, uuid));
    }

    public interface IScanResult
    {
        IDevice Device { get; }
        IAdvertisementData AdvertisementData { get; }
    }

    public interface IAdvertisementData
    {
        byte[] ManufacturerData { get; }
        Guid[] ServiceUuids { get; }
    }

    public interface IDevice
    {
        Guid Uuid { get; }
        string Name { get; }
        IObservable<IDevice> ConnectWait(object config);
        bool IsConnected();
        IObservable<CharacteristicGattResult> ReadCharacteristic(Guid serviceUuid, Guid characteristicUuid);
        void CancelConnection();
    }

    public class CharacteristicGattResult
    {
        public CharacteristicGattResult(byte[] data) => Data = data;

        public byte[] Data { get; }
    }

    public class BleException : Exception
    {
        public BleException(string message) : base(message) { }
    }

    internal record ScanResult(IDevice Device, SimulatedSensor Sensor) : IScanResult, IAdvertisementData
    {
        public IAdvertisementData AdvertisementData => this;
        public byte[] ManufacturerData => Sensor.ManufacturerData;
        public Guid[] ServiceUuids => Sensor.ServiceUuids;
    }

    /// <summary>
    /// A handle on a sensor by its id: each call sees the sensor as it is now.
    /// </summary>
    internal class Device : IDevice
    {
        private readonly BleAdapter adapter;
        private bool connected;

        public Device(BleAdapter adapter, Guid uuid)
        {
            this.adapter = adapter;
            Uuid = uuid;
        }

        public Guid Uuid { get; }
        public string Name => adapter.Find(Uuid)?.Name;
        private bool InReach => Android.SimulatedPhone.BluetoothOn && adapter.Find(Uuid) is { OutOfRange: false };

        public IObservable<IDevice> ConnectWait(object config) => Observable.Defer(() =>
        {
            connected = InReach;
            return connected ? Observable.Return<IDevice>(this) : Observable.Throw<IDevice>(new BleException("Connection to " + Uuid + " failed"));
        });

        public bool IsConnected() => connected && InReach;

        public IObservable<CharacteristicGattResult> ReadCharacteristic(Guid serviceUuid, Guid characteristicUuid) => Observable.Defer(() =>
        {
            if (!IsConnected())
                return Observable.Throw<CharacteristicGattResult>(new BleException("Not connected"));
            if (!adapter.Find(Uuid).Characteristics.TryGetValue((serviceUuid, characteristicUuid), out var value))
                return Observable.Throw<CharacteristicGattResult>(new BleException("No characteristic " + characteristicUuid));
            // Android reports a refused read as the GATT status ReadNotPermitted.
            return value == null
                ? Observable.Throw<CharacteristicGattResult>(new BleException("Read failed: ReadNotPermitted"))
                : Observable.Return(new CharacteristicGattResult(value));
        });

        public void CancelConnection() => connected = false;
    }
}
