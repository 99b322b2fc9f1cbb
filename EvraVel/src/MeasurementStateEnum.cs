/*
 * Marks a measurement as Obsolete, which is zero and the default, or Recent.
 */
namespace EvraVel;

public enum MeasurementStateEnum : int
{
    Obsolete = 0,
    Recent = 1
}
