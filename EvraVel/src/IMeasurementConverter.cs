/*
 * Turns a raw byte array into a float for the measurement type it reports, and exposes an integer
 * Size.
 */
namespace EvraVel;

public interface IMeasurementConverter
{
    MeasurementType MeasurementType { get; }

    int Size { get; }

    float ToFloat(byte[] value);
}
