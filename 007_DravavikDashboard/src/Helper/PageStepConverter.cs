using System.Globalization;
using System.Windows.Data;

namespace Dravavik.Dashboard.Helper
{
    /// <summary>
    /// The page a pager button goes to: the bound current page plus the step given as parameter
    /// (-1 or 1). The paged views clamp a page out of range to the first or last.
    /// </summary>
    public class PageStepConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            (value is int page ? page : 1) + int.Parse(parameter?.ToString() ?? "0", CultureInfo.InvariantCulture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
