/*
 * Saved window layout: screen point, size, device name and window state, plus maximized and
 * stick-to-display flags that default to true.
 */
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Windows;
using Dravavik.Common.Helpers;

namespace Dravavik.Common.Persistence
{
    public class LayoutInfo
    {
        public int Id { get; set; }
        public bool IsMaximized { get; set; } = true;
        public bool StickToDisplay { get; set; } = true;
        public Point Screen { get; set; }
        public string WindowInfo { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
        public string DeviceName { get; set; }
        public WinState WinState { get; set; }

        /// <summary>
        /// Makes a deep copy through a JSON round trip, so only members that Json.NET writes and
        /// reads survive into the copy.
        /// </summary>
        public LayoutInfo Clone()
        {
            return JsonConvert.DeserializeObject<LayoutInfo>(JsonConvert.SerializeObject(this));
        }
    }
}
