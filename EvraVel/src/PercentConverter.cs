/*
 * Shows a fraction as a whole percent, capped at 100. For example, 0.456 becomes "46 %", 1.5
 * becomes "100 %", and exactly zero shows nothing. The value must be a boxed float.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace EvraVel
{
    public class PercentConverter : ConverterBase
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            float percent = (float)value;
            percent = Math.Min(percent * 100, 100);
            if (percent == 0)
                return "";
            return string.Format("{0:0} %", percent);
        }
    }
}
