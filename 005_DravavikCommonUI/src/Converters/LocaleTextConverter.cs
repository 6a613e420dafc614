using System.Globalization;
using System.Windows.Data;
using Dravavik.Common.Contracts;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Common.UI.Converters
{
    /// <summary>
    /// The text of a locale key in the current language; the key itself where no locale service is
    /// registered.
    /// </summary>
    public class LocaleTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is string key ? LocaleVm.Resolve<ILocaleService>()?.GetLocaleString(key) ?? key : value;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
