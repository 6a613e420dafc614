/*
 * Maps a value naming an EventType to a Visibility. The listed access-controller, NVR,
 * routed-generic and VMS-generic types collapse the element. Everything else is Visible, including
 * null and values that are not EventType names. As a MarkupExtension it returns itself, so XAML
 * can use it inline without declaring a resource.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using Dravavik.Common.Models.Enums;

namespace Dravavik.Search.Converters
{
    public class PlayVisibilityConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Parsing the ToString() result accepts an EventType value or its name,
            // case-sensitively. Numeric strings also parse, even to undefined values, and those
            // fall through to Visible.
            var eventType = Enum.TryParse<EventType>(value?.ToString(), out var e);
            if (eventType)
            {
                switch (e)
                {
                    case EventType.AccessControllerEvent:
                    case EventType.AccessControllerDeviceEvent:
                    case EventType.NetworkVideoRecorderAlarmEvent:
                    case EventType.NetworkVideoRecorderDeviceEvent:
                    case EventType.AccessControllerAlarmEvent:
                    case EventType.AccessControllerManualActionEvent:
                    case EventType.RoutedGenericEvent:
                    case EventType.RoutedGenericDeviceEvent:
                    case EventType.VMSGenericEvent:
                    case EventType.VMSGenericDeviceEvent:
                        return Visibility.Collapsed;
                    default:
                        break;
                }
            }

            // Unparsed input and types not listed above both end here.
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: changes in the target never write back.
            return Binding.DoNothing;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
