/*
 * Reports whether an integer battery level counts as empty, which holds strictly below 10. A level
 * of exactly 10 gives false, and so does any value that is not an int.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace EvraVel
{
    public class BatteryIsEmpty : ConverterBase
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int)
            {
                int BatteryLevel = (int)value;
                return BatteryLevel < 10;
            }
            return false;
        }
    }
}
