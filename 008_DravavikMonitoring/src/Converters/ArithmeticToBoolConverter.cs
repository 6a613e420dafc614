/*
 * Turns a bound collection's item count into a bool by comparing it with a numeric converter
 * parameter, using the comparison named by Operation. Values that are not collections, and unknown
 * operations, give false. Because it is a markup extension whose ProvideValue returns itself, XAML
 * can declare and configure it inline.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;

namespace Dravavik.Monitoring.Converters
{

    public class ArithmeticToBoolConverter : MarkupExtension, IValueConverter
    {
        public string Operation { get; set; }
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            if (value is not IEnumerable enumerable)
                return false;

            var count = enumerable.Cast<object>().Count();
            // The parameter must parse as a double in the current culture; with GT and "0", an
            // empty list gives false and a two-item list gives true.
            var threshholdValue = double.Parse(parameter.ToString());

            if (Operation.Equals(ArithmeticOperation.GT))
            {
                return count > threshholdValue;
            }
            if (Operation.Equals(ArithmeticOperation.EQ))
            {
                return count == threshholdValue;
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
