/*
 * Serves as the base for converters fed by several bindings at once, usable directly from XAML
 * because ProvideValue returns the instance itself. Subclasses supply Convert, and ConvertBack
 * returns null unless it is overridden.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvraVel
{
    public abstract class MultiConverterBase : IMultiValueConverter, IMarkupExtension
    {
        public abstract object Convert(object[] values, Type targetType, object parameter, CultureInfo culture);

        public virtual object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
