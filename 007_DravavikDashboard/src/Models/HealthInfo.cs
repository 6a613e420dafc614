namespace Dravavik.Dashboard.Models
{
    /// <summary>
    /// Counts of one dashboard area (app servers, recorders, cameras, gateways, security) as the
    /// health streams and tiles carry them.
    /// </summary>
    public class HealthInfo
    {
        public ResourceCategory ResourceCategory { get; set; }
        public int TotalCount { get; set; }
        public int OkCount { get; set; }
        public int WarningCount { get; set; }
        public int ErrorCount { get; set; }
    }
}
