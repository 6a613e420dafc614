using Prism.Mvvm;

namespace Dravavik.Dashboard.Models
{
    /// <summary>
    /// Free space of the application server's destination path.
    /// </summary>
    public class VirtualSpace
    {
        public double AvailableSpace { get; set; }
        public double TotalSpace { get; set; }
    }

    /// <summary>
    /// One sample of the dashboard-sampling API (CPU, RAM, latency ... by SampleType).
    /// </summary>
    public class DashboardSampling
    {
        public string SourceID { get; set; }
        public int SampleType { get; set; }
        public DateTime SampleTime { get; set; }
        public string SampleValue { get; set; }
        public double CpuSampleValue { get; set; }
        public double RamSampleValue { get; set; }
    }

    /// <summary>
    /// Body of the dashboard-sampling request.
    /// </summary>
    public class DashboardSamplingPayLoad
    {
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public string SourceID { get; set; }
        public int SampleType { get; set; }
        public int ResponseType { get; set; }
        public string GroupByType { get; set; }
        public int AggregateTimeInterval { get; set; }
    }

    /// <summary>
    /// A name and a count, with the colour group (0-9) the charts and HTML export use.
    /// </summary>
    public class CameraModelInfo : BindableBase
    {
        private double _modelCount;
        public string ModelName { get; set; }
        public double ModelCount
        {
            get => _modelCount;
            set => SetProperty(ref _modelCount, value);
        }
        public int Group { get; set; }
        public double Value { get; set; }
    }

    /// <summary>
    /// One point of a chart: category (x) and value (y).
    /// </summary>
    public class GraphInfo
    {
        public GraphInfo(string category, double value)
        {
            Category = category;
            Value = value;
        }

        public string Category { get; set; }
        public double Value { get; set; }
        public string Title { get; set; }
    }
}
