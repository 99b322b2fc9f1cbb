/*
 * Yields true only when the bound object is an IDraroroDevice whose DeviceID is not Guid.Empty.
 * Null and any other type give false.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace EvraVel
{
    public class NonEmptyGuidConverter : ConverterBase
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IDraroroDevice device = value as IDraroroDevice;
            if (device != null)
                return device.DeviceID != Guid.Empty;
            return false;
        }
    }
}
