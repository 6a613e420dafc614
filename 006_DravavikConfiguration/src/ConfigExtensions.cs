using System.ComponentModel;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Threading;
using System.Xml;

namespace Dravavik.Configuration
{
    /// <summary>
    /// Helpers that the Configuration view models call as extensions: input checks of the dialogs and
    /// the hop to the UI thread. In the root namespace, so every view model of the module finds them.
    /// </summary>
    public static class ConfigExtensions
    {
        /// <summary>
        /// Runs the action on the UI dispatcher and completes when it has run; without an application
        /// (no dispatcher) it runs at once on the calling thread.
        /// </summary>
        public static Task RunOnDispatcher(this object _, Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
                return Task.CompletedTask;
            }

            return dispatcher.InvokeAsync(action).Task;
        }

        /// <summary>
        /// A dotted IPv4 address of four parts (192.168.1.10); a host name or a shortened form fails.
        /// </summary>
        public static bool IsValidIpAddress(this string address)
        {
            return !string.IsNullOrWhiteSpace(address)
                   && address.Split('.').Length == 4
                   && IPAddress.TryParse(address, out var ip)
                   && ip.AddressFamily == AddressFamily.InterNetwork;
        }

        public static bool IsValidEmailAddress(this string address)
        {
            if (string.IsNullOrWhiteSpace(address))
                return false;

            try
            {
                return new MailAddress(address).Address == address.Trim();
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// The digits of a server message in their order ("Error 1203: expired" gives "1203").
        /// </summary>
        public static string GetNumericStringFromText(this string text)
        {
            return new string((text ?? string.Empty).Where(char.IsDigit).ToArray());
        }

        /// <summary>
        /// The member's [Description], else its name.
        /// </summary>
        public static string GetEnumDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field?.GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault() as DescriptionAttribute;
            return attribute?.Description ?? value.ToString();
        }

        /// <summary>
        /// Whole days of an ISO 8601 duration as the server stores intervals ("P7D" gives 7); the
        /// reverse of TimeSpan.FromDays(days).ToXmlString(). Empty gives 0.
        /// </summary>
        public static int GetDuration(this string isoDuration)
        {
            return string.IsNullOrWhiteSpace(isoDuration) ? 0 : (int)XmlConvert.ToTimeSpan(isoDuration).TotalDays;
        }
    }
}
