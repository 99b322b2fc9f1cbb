/*
 * Shows a bound ColorScheme as its display word via ToText. The value must be a boxed ColorScheme,
 * or the cast throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace EvraVel
{
    public class ColorSchemeName : ConverterBase
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((ColorScheme)value).ToText();
        }
    }
}
