namespace Dravavik.Configuration.Models
{
    /// <summary>
    /// Operation on a PTZ preset tour; its name is the OperationType the server's preset-tour
    /// request carries.
    /// </summary>
    public enum PresetOperationType
    {
        Start,
        Stop
    }
}
