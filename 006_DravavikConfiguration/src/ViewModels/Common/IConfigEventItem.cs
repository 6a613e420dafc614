namespace Dravavik.Configuration.ViewModels.Common
{
    /// <summary>
    /// Marks the events offered on the configuration pages (ConfigEventVm and its group).
    /// </summary>
    public interface IConfigEventItem
    {
    }
}
