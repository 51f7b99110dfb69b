using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Common
{
    /// <summary>
    /// Inverts a bool: shows a view while the bound flag is false.
    /// </summary>
    public class BoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool flag && flag);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool flag && flag);
    }

    /// <summary>
    /// The inverting bool converter as a markup extension, used as {local:BooleanConverter}.
    /// </summary>
    public class BooleanConverter : BoolConverter, IMarkupExtension
    {
        public object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
