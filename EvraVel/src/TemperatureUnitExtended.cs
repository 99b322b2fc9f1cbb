/*
 * Extension methods convert values between Celsius and a chosen unit through UnitsNet, and give
 * each unit's first letter. NaN passes through both conversions unchanged.
 */
using System;
using UnitsNet;

namespace EvraVel;

public static class TemperatureUnitExtended
{
    public static string ToChar(this TemperatureUnit temperatureUnit)
    {
        // Takes the first letter of the member name, so Celsius gives C and Fahrenheit gives F.
        return temperatureUnit.ToString().Substring(0, 1);
    }

    public static double FromCelsius(this TemperatureUnit temperatureUnit, double value)
    {
        if (double.IsNaN(value))
            return value;

        return temperatureUnit switch
        {
            TemperatureUnit.Fahrenheit => Math.Round(Temperature.FromDegreesCelsius(value).DegreesFahrenheit, 1),
            _ => Math.Round(value, 1)
        };
    }

    public static double ToCelsius(this TemperatureUnit temperatureUnit, double value)
    {
        if (double.IsNaN(value))
            return value;

        return temperatureUnit switch
        {
            TemperatureUnit.Fahrenheit => Temperature.FromDegreesFahrenheit(value).DegreesCelsius,
            _ => value
        };
    }
}
