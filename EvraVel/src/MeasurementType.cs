/*
 * Numbers the measured quantities from one to four; no member has the value zero.
 */
namespace EvraVel;

public enum MeasurementType : int
{
    Co2 = 0x01,
    Temperature = 0x02,
    Humidity = 0x03,
    Pressure = 0x04
}
