using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Dravavik.Dashboard.Helper
{
    /// <summary>
    /// Renders a chart for the HTML reports.
    /// </summary>
    public static class HTMLReportHelper
    {
        /// <summary>
        /// Saves the element as a PNG file at path and returns the path, which the report uses as
        /// the image source.
        /// </summary>
        public static string GetImagefromControl(string path, FrameworkElement element)
        {
            System.IO.File.WriteAllBytes(path, GetPng(element));
            return path;
        }

        /// <summary>
        /// The element drawn as PNG bytes, at the screen's resolution.
        /// </summary>
        public static byte[] GetPng(FrameworkElement element)
        {
            var dpi = VisualTreeHelper.GetDpi(element);
            var bitmap = new RenderTargetBitmap(
                Math.Max(1, (int)Math.Ceiling(element.ActualWidth * dpi.DpiScaleX)),
                Math.Max(1, (int)Math.Ceiling(element.ActualHeight * dpi.DpiScaleY)),
                dpi.PixelsPerInchX, dpi.PixelsPerInchY, PixelFormats.Pbgra32);
            bitmap.Render(element);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using var stream = new System.IO.MemoryStream();
            encoder.Save(stream);
            return stream.ToArray();
        }
    }
}
