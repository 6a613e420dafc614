namespace Dravavik.Common.Models.Map
{
    public class MapImage
    {
        /// <summary>
        /// Whether the image is fitted to the page (else shown at its actual size).
        /// </summary>
        public bool Fit { get; set; }
    }
}
