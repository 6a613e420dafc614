/*
 * VaxInput and VaxOutput describe panel points, each with a customer ID, parent panel ID, name and
 * MAC, an index on the panel and an event reporting flag. Inputs add inverted and supervised
 * flags. Outputs add door index, normally-closed state, relay usage values and external buzzer
 * flags. Id is a string, while customer and panel IDs are int.
 */
namespace Dravavik.Configuration.Models;

public class VaxInput
{
    public int CustomerId { get; set; }
    public bool DoNotReportEvents { get; set; }
    public string Id { get; set; }
    public int IndexOnPanel { get; set; }
    public int InputUsageVal { get; set; }
    public bool IsInverted { get; set; }
    public bool IsSupervised { get; set; }
    public string Name { get; set; }
    public string ParentName { get; set; }
    public int ParentPanelId { get; set; }
    public string ParentPanelMac { get; set; }
}

public class VaxOutput
{
    public int CustomerId { get; set; }
    public int DefaultRelayUsageVal { get; set; }
    public bool DoNotReportEvents { get; set; }
    public int DoorIndex { get; set; }
    public bool GlobalExternalBuzzer { get; set; }
    public bool GlobalExternalBuzzerDisableHeldOpen { get; set; }
    public string Id { get; set; }
    public int IndexOnPanel { get; set; }
    public bool IsNormallyClosed { get; set; }
    public string Name { get; set; }
    public string ParentName { get; set; }
    public int ParentPanelId { get; set; }
    public string ParentPanelMac { get; set; }
    public int RelayUsageVal { get; set; }
}
