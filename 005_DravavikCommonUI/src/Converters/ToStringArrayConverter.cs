using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Dravavik.Common.UI.Converters
{
    /// <summary>
    /// Joins the bound values, as text, into one string array, leaving out null and empty ones: the
    /// parameter of commands that take several inputs, such as a door override, which sends nothing
    /// when an input is missing.
    /// </summary>
    public class ToStringArrayConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) =>
            values.Select(v => v?.ToString()).Where(v => !string.IsNullOrEmpty(v)).ToArray();

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
