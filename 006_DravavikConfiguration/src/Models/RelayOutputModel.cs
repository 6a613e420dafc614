/*
 * Relay options list the delay times and modes available to a relay. The chosen delay, idle state
 * and mode are kept as strings, and RelayOutputSettingPayload carries the same three under
 * camelCase names.
 */
using System.Collections.Generic;

namespace Dravavik.Configuration.Models;

public class RelayOutputOptionsModel
{
    public List<string> DelayTimes { get; set; }
    public bool Discrete { get; set; }
    public List<string> Modes { get; set; }
    public string RelayId { get; set; }
}

public class RelayOutputSettingModel
{
    public string Delay { get; set; }
    public string IdleState { get; set; }
    public string Mode { get; set; }
}

public class RelayOutputSettingPayload
{
    public string mode { get; set; }
    public string delay { get; set; }
    public string idleState { get; set; }
}

public class RelayOutputStateModel
{
    public string State { get; set; }
}
