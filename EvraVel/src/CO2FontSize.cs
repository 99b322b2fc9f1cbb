/*
 * Derives a smaller font size from a bound double by dividing it by 1.3, so 26 becomes 20, while
 * any negative input falls back to 130.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace EvraVel
{
    public class CO2FontSize : ConverterBase
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed double, since unboxing an int or null here throws.
            double FontSize = (double)value;
            if (FontSize < 0)
                return 130.0;
            return FontSize / 1.3;
        }
    }
}
