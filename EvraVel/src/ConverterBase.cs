/*
 * Serves as the base for single-value converters that XAML can use directly as markup extensions.
 * ProvideValue returns the instance itself, so each use in markup gets its own converter object.
 * Subclasses supply Convert, and ConvertBack passes the value through unchanged unless it is
 * overridden.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvraVel
{
    public abstract class ConverterBase : IValueConverter, IMarkupExtension
    {
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
