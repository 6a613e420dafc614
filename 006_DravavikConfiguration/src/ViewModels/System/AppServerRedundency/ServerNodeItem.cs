namespace Dravavik.Configuration.ViewModels.SystemSettings.AppServerRedundency
{
    /// <summary>
    /// Plain data about one server redundancy node, with no change notification.
    /// </summary>
    public class ServerNodeItem
    {
        public string Name { get; set; }
        public string IP { get; set; }
        public bool IsActive { get; set; }
        public string MacAddress { get; set; }
        public string ServerType { get; set; }
        public string AdapterName { get; set; }
    }
}
