/*
 * Formats a pressure value for display in the chosen unit, using two bindings: the float value,
 * converted through FromPa, and the PressureUnit. A missing, NaN or mistyped input gives an empty
 * string.
 */
using System;
using System.Globalization;
using System.Text;
using Xamarin.Forms;

namespace EvraVel
{
    public class PressureMeasurement : MultiConverterBase
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The NaN test runs before the type checks, so an unset float reading shows as blank
            // text.
            if (values.Length < 2 || values[0] == null || values[1] == null || (values[0] is float nan && float.IsNaN(nan)))
                return "";
            float PressureValue;
            if (values[0] is float)
                PressureValue = (float)values[0];
            else
                return "";
            PressureUnit LocalPressureUnit;
            if (values[1] is PressureUnit)
                LocalPressureUnit = (PressureUnit)values[1];
            else
                return "";
            PressureValue = (float)PressureUnitExtended.FromPa(LocalPressureUnit, PressureValue);
            // Builds the format from the unit's precision. Precision 2 gives "{0:0.00}" and shows
            // 1013.254 as "1013.25", while precision 0 gives "{0:0}" and rounds to a whole number.
            // The current culture, not the culture argument, chooses the decimal mark.
            StringBuilder format = new StringBuilder("{0:0");
            if (LocalPressureUnit.Precision() > 0)
                format.Append(".").Append('0', LocalPressureUnit.Precision());
            return string.Format(format.Append("}").ToString(), PressureValue).Trim();
        }
    }
}
