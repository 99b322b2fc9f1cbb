/*
 * Picks the color for battery text from two bound values, the integer level and the active
 * ColorScheme, reading colors from the application's resource dictionary. Too few, missing or
 * wrongly typed values give Transparent.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace EvraVel
{
    public class BatteryColor : MultiConverterBase
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length < 2 || values[0] == null || values[1] == null)
                return Color.Transparent;
            int BatteryLevel;
            if (values[0] is int)
                BatteryLevel = (int)values[0];
            else
                return Color.Transparent;

            ColorScheme Scheme;
            if (values[1] is ColorScheme)
                Scheme = (ColorScheme)values[1];
            else
                return Color.Transparent;
            // Levels below 10 use the Accent resource whatever the scheme. From 10 up, the
            // scheme's active text color is used, and any scheme other than Dark, including Off,
            // takes the light key.
            if (BatteryLevel < 10)
                return (Color)Application.Current.Resources["Accent"];
            string colorName = Scheme == ColorScheme.Dark ? "ActiveDarkText" : "ActiveText";
            return (Color)Application.Current.Resources[colorName];
        }
    }
}
