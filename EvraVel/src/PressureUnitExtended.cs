using System;
using UnitsNet;

namespace EvraVel;

public static class PressureUnitExtended
{
    /// <summary>
    /// Decimals shown for each unit, so that one step is about the sensor's 10 Pa resolution.
    /// </summary>
    public static int Precision(this PressureUnit pressureUnit)
    {
        return pressureUnit switch
        {
            PressureUnit.inHg => 2,
            PressureUnit.atm => 3,
            PressureUnit.psi => 2,
            _ => 1
        };
    }

    /// <summary>
    /// Converts pascals to the chosen unit and rounds to its precision, e.g. 101330 becomes
    /// 1013.3 hPa or 1.000 atm.
    /// </summary>
    public static double FromPa(this PressureUnit pressureUnit, double value)
    {
        // NaN passes through unchanged, so a missing reading stays missing.
        if (double.IsNaN(value))
            return value;

        var pressure = Pressure.FromPascals(value);
        return Math.Round(pressureUnit switch
        {
            PressureUnit.mmHg => pressure.MillimetersOfMercury,
            PressureUnit.inHg => pressure.InchesOfMercury,
            PressureUnit.atm => pressure.Atmospheres,
            PressureUnit.psi => pressure.PoundsForcePerSquareInch,
            _ => pressure.Hectopascals
        }, pressureUnit.Precision());
    }
}
