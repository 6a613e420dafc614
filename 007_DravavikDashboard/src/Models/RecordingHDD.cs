namespace Dravavik.Dashboard.Models
{
    /// <summary>
    /// Disk report of a recorder, as the RecordingHDMIsUnavailable event carries it.
    /// </summary>
    public class RecordingHDD
    {
        public string Name { get; set; }
        public List<HddDatum> Data { get; set; }
    }

    public class HddDatum
    {
        public string Model { get; set; }
        public string Serial { get; set; }
        public string InterfaceType { get; set; }
        public string Status { get; set; }
    }
}
