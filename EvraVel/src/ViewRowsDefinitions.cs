/*
 * Produces a Grid's row layout from the bound landscape flag by parsing a star-sizing string into
 * a RowDefinitionCollection. Input that is not a bool yields null.
 */
using System;
using System.Globalization;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace EvraVel
{
    public class ViewRowsDefinitions : ConverterBase
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                bool IsLandscape = (bool)value;

                string height;
                // Star weights share the height in proportion: in "1*,2*,16*,5*,1*" the weights
                // total 25, so the third row gets 16/25 of it. On iOS 11 or later the first row is
                // larger, and portrait gets five rows instead of four.
                if (IsLandscape)
                {
                    height = "1*,2*,16*,5*,1*";
                    if (DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Version.Major >= 11)
                        height = "2*,2*,16*,6*,1*";
                }
                else
                {
                    height = "1*,2*,16*,6*";
                    if (DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Version.Major >= 11)
                        height = "2*,2*,16*,5*,1*";
                }

                return new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString(height);
            }
            return null;
        }
    }
}
