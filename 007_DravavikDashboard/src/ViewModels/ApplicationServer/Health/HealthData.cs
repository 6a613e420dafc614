/*
 * Pairs a health entry's name with its data, both optional strings.
 */
namespace Dravavik.Dashboard.ViewModels.ApplicationServer.Health
{
    public class HealthData
    {
        public string? Name { get; set; }
        public string? Data { get; set; }
    }
}
