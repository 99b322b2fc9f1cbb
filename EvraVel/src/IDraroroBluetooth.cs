/*
 * Defines a Bluetooth abstraction that finds devices advertising a given service UUID and reads
 * one characteristic's raw bytes by device, service and characteristic UUIDs. It also reports
 * whether a system service is enabled, opens that service's settings and lets callers subscribe to
 * state change events.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace EvraVel;

public interface IDraroroDevice
{
    Guid DeviceID { get; }

    string Name { get; }

    bool Selected { get; }
}

public interface IDraroroBluetooth
{
    Task<IList<IDraroroDevice>> DiscoverDevices(Guid serviceUuid, CancellationToken cancellationToken);

    Task<byte[]> ReadCharacteristic(Guid deviceUuid, Guid serviceUuid, Guid characteristicUuid, CancellationToken cancellationToken);

    void Stop();

    bool IsEnabled(SysService service);
    
    void RegisterStateHandler(EventHandler<SettingsEventArgs> handler);
    
    void UnRegisterStateHandler(EventHandler<SettingsEventArgs> handler);

    void OpenSettings(SysService service);
}
