using System;
using System.Globalization;
using Xamarin.Forms;

namespace QuabeRio.Components
{
    /// <summary>
    /// Turns true into false and anything else into true, in both directions.
    /// </summary>
    public class InverterBooleano : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Convert(value, targetType, parameter, culture);
    }
}
