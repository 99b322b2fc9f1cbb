/*
 * Resolves a color role, given as the converter parameter, to a resource color for the bound
 * ColorScheme. Only ColorScheme.Dark gets the dark variant, and every other scheme gets the light
 * one.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace EvraVel
{
    public class ColorSchemeColor : ConverterBase
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ColorScheme)
            {
                ColorScheme Scheme = (ColorScheme)value;
                string colorName = "";
                // Each test compares the parameter with one role name, and Background and
                // NavigationBar resolve to the same resource keys. An unrecognized role leaves
                // colorName empty, so the method falls through to Transparent, as it also does for
                // a value that is not a ColorScheme.
                if (parameter.Equals("Background"))
                    colorName = Scheme == ColorScheme.Dark ? "DashDarkBackground" : "DashBackground";
                if (parameter.Equals("TextBack"))
                    colorName = Scheme == ColorScheme.Dark ? "TextDarkBackground" : "TextBackground";
                if (parameter.Equals("Text"))
                    colorName = Scheme == ColorScheme.Dark ? "ActiveDarkText" : "ActiveText";
                if (parameter.Equals("StatusBar"))
                    colorName = Scheme == ColorScheme.Dark ? "DarkStatusBar" : "StatusBar";
                if (parameter.Equals("NavigationBar"))
                    colorName = Scheme == ColorScheme.Dark ? "DashDarkBackground" : "DashBackground";
                if (colorName != "")
                    return (Color)Application.Current.Resources[colorName];
            }
            return Color.Transparent;
        }
    }
}
