using System.Globalization;
using System.Windows.Data;
using Dravavik.Monitoring.ViewModels;

namespace Dravavik.Monitoring.Converters;

/// <summary>
/// Gives a layout cell its container: the grid's cell at the index passed as parameter.
/// </summary>
public class GridIndexerConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is GridVm gridVm && parameter is int index ? gridVm[index] : null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
