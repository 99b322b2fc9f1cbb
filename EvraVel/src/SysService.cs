/*
 * Names the system services that IDraroroBluetooth can check, or open the settings for.
 */
namespace EvraVel;

public enum SysService
{
    Bluetooth = 0,
    Location
}
