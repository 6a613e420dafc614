/*
 * Convert yields true when the bound value equals the parameter, and null when the value is null.
 * ConvertBack returns the parameter only for true; otherwise it returns Binding.DoNothing, leaving
 * the source unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Dravavik.Search.Converters
{
    public class ComparisonConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.Equals(true) == true ? parameter : Binding.DoNothing;
        }
    }
}
