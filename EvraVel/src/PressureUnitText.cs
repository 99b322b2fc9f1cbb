/*
 * Shows a bound PressureUnit by its enum member name, and anything that is not a PressureUnit
 * gives an empty string.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace EvraVel
{
    public class PressureUnitText : ConverterBase
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is PressureUnit)
                return ((PressureUnit)value).ToString();
            return "";
        }
    }
}
