/*
 * Turns a Celsius float into display text in a chosen temperature unit, or an empty string for
 * missing, non-float or NaN input.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace EvraVel
{
    public class TemperatureMeasurement : MultiConverterBase
    {
        /// <summary>
        /// Expects values[0] in Celsius and values[1] as the display unit; always one decimal.
        /// </summary>
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length < 2 || values[0] == null || values[1] == null || (values[0] is float nan && float.IsNaN(nan)))
                return "";
            float TemperatureValue;

            if (values[0] is float)
                TemperatureValue = (float)values[0];
            else
                return "";

            TemperatureUnit LocalTemperatureUnit;
            // Checking the type first turns a wrong unit into blank text instead of a cast
            // exception.
            if (values[1] is TemperatureUnit)
                LocalTemperatureUnit = (TemperatureUnit)values[1];
            else
                return "";

            // Rounding to one decimal happens after conversion, so it applies to the target-unit
            // value.
            return string.Format("{0:0.0}", TemperatureUnitExtended.FromCelsius(LocalTemperatureUnit, TemperatureValue));
        }
    }
}
