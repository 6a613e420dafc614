/*
 * Plain settings object of four boolean flags, each false until set.
 */
namespace Dravavik.Mini.Helpers
{
    public class AppSettings
    {
        public bool KeepAspectRatio { get; set; }
        public bool ShowThumbnailImage { get; set; }        
        public bool EnableDigitalAuthentication { get; set; }
        public bool ShowVideoInfoIcon { get; set; }
    }
}
