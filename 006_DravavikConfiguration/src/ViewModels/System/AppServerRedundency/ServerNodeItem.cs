namespace Dravavik.Configuration.ViewModels.SystemSettings.AppServerRedundency
{
    /// <summary>
    /// Plain data about one server redundancy node, with no change notification. Status: the
    /// node's application server reports as connected.
    /// </summary>
    public class ServerNodeItemVm
    {
        public string Id { get; set; }
        public bool Status { get; set; }
        public string Name { get; set; }
        public string IP { get; set; }
        public bool IsActive { get; set; }
        public string MacAddress { get; set; }
        public string ServerType { get; set; }
        public string AdapterName { get; set; }
    }
}
