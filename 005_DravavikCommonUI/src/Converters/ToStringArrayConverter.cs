using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Dravavik.Common.UI.Converters
{
    /// <summary>
    /// Joins the bound values, as text, into one string array (a null value stays null): the
    /// parameter of commands that take several inputs, such as a door override.
    /// </summary>
    public class ToStringArrayConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) =>
            values.Select(v => v?.ToString()).ToArray();

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
