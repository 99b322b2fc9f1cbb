/*
 * Formats a bound float humidity as text using the current culture, and shows an empty string when
 * the reading is NaN. The value must be a boxed float.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace EvraVel
{
    public class HumidityMeasurement : ConverterBase
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (float.IsNaN((float)value))
                return "";
            return ((float)value).ToString();
        }
    }
}
