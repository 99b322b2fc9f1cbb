/*
 * Lists the temperature units; Celsius is zero, so it is the default.
 */
namespace EvraVel;

public enum TemperatureUnit
{
    Celsius = 0,
    Fahrenheit
}
