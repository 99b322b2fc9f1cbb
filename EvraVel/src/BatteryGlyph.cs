/*
 * Builds a FontImageSource for a battery icon from a multi-binding of the integer level and the
 * ColorScheme, with the icon size passed as the converter parameter. It uses the same glyph
 * thresholds as the single-value battery converter and colors the icon from application resources.
 * Any missing or mistyped input, including a parameter that is not a string, returns null, so no
 * image is shown.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace EvraVel
{
    public class BatteryGlyph : MultiConverterBase
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length < 2 || values[0] == null || values[1] == null)
                return null;
            int BatteryLevel;
            if (values[0] is int)
                BatteryLevel = (int)values[0];
            else
                return null;

            ColorScheme Scheme;
            if (values[1] is ColorScheme)
                Scheme = (ColorScheme)values[1];
            else
                return null;

            string FontSize = parameter as string;
            // The parameter must be an integer string such as "24", because int.Parse below throws
            // a FormatException for "24.5" or any other non-integer text.
            if (FontSize != null)
            {
                string batteryGlyph = "\ue821";
                if (BatteryLevel > 10)
                    batteryGlyph = "\ue822";
                if (BatteryLevel > 20)
                    batteryGlyph = "\ue823";
                if (BatteryLevel > 30)
                    batteryGlyph = "\ue824";
                if (BatteryLevel > 40)
                    batteryGlyph = "\ue825";
                if (BatteryLevel > 50)
                    batteryGlyph = "\ue826";
                if (BatteryLevel > 60)
                    batteryGlyph = "\ue827";
                if (BatteryLevel > 70)
                    batteryGlyph = "\ue828";
                if (BatteryLevel > 80)
                    batteryGlyph = "\ue829";
                if (BatteryLevel > 90)
                    batteryGlyph = "\ue82a";
                // Below 10 the Red resource is used. Otherwise the color follows the scheme, and
                // Off is treated like Light because only Dark is tested.
                string colorName = BatteryLevel < 10 ? "Red" : (Scheme == ColorScheme.Dark ? "ActiveDarkText" : "ActiveText");
                Color colorBattery = (Color)Application.Current.Resources[colorName];
                return new FontImageSource { Glyph = batteryGlyph, FontFamily = "DraroroFont", Size = int.Parse(FontSize), Color = colorBattery };
            }
            return null;
        }
    }
}
