/*
 * Lays a StackLayout out horizontally when the bound landscape flag is true and vertically when it
 * is false. The value must be a boxed bool.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace EvraVel
{
    public class LandscapeToOrientation : ConverterBase
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? StackOrientation.Horizontal : StackOrientation.Vertical;
        }
    }
}
