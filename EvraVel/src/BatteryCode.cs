/*
 * Turns an integer battery level into a single icon-font glyph string, choosing the glyph by which
 * tenth of the range the level falls in. Any value that is not a boxed int yields an empty string.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace EvraVel
{
    public class BatteryCode : ConverterBase
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int)
            {
                int BatteryLevel = (int)value;
                string batteryGlyph = "\ue821";
                // Each test overwrites the previous choice, so the last threshold passed wins: 10
                // keeps the first glyph, 11 gets the second and 95 the last. Negative levels stay
                // on the first glyph and levels above 100 stay on the last.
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
                return batteryGlyph;
            }
            return "";
        }
    }
}
