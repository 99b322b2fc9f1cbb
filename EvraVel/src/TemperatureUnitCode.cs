/*
 * Shows a bound TemperatureUnit through its ToChar extension. The value must be a boxed
 * TemperatureUnit, or the cast throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace EvraVel
{
    public class TemperatureUnitCode : ConverterBase
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((TemperatureUnit)value).ToChar();
        }
    }
}
