/*
 * Says whether a device can be connected, is busy or is out of range; Connectable is the zero
 * default.
 */
namespace EvraVel;

public enum DeviceConnectionStatus
{
    Connectable = 0,
    Busy,
    OutOfRange
}
