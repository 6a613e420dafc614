using System.Globalization;
using System.Windows.Data;
using Dravavik.Common.Helpers;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Common.UI.Converters
{
    /// <summary>
    /// Joins two bound values into the ViewCommandParameter a view command takes: the first value as
    /// Item1, the second as Item2; a value of another type is passed as null.
    /// </summary>
    public abstract class ViewCommandParamConverterBase<T1, T2> : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return new ViewCommandParameter<T1, T2>
            {
                Item1 = values?.Length > 0 && values[0] is T1 item1 ? item1 : default,
                Item2 = values?.Length > 1 && values[1] is T2 item2 ? item2 : default
            };
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
