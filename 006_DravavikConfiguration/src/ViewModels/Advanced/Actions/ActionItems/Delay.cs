/*
 * Edits a pause action as whole minutes plus seconds, stored in the action as an xs:duration
 * string. LoadModel parses that string into Minutes and Seconds and records them as the baseline
 * for change tracking, and GetModel turns the two values back into a duration. Reset restores
 * defaults when no action is saved and reloads the saved one when values had changed.
 */
using Prism.Commands;
using System;
using System.Text.Json.Serialization;
using System.Xml;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.Models.Rules;

namespace Dravavik.Configuration.ViewModels.Advanced.Actions.ActionItems;

public class Delay : ActionItemBase
{
    private Dravavik.Configuration.Models.Action? _action;
    private int _minutes;
    private int _seconds = 1;

    public Delay()
    {
        Type = "PauseAction";
        Text = "Delay";
    }

    public int Minutes
    {
        get => _minutes;
        set => SetProperty(ref _minutes, value);
    }

    public int Seconds
    {
        get => _seconds;
        set
        {
            // Values below 1 are ignored and the previous value remains, so Seconds stays at 1 or
            // more.
            if(value < 1) return;
            SetProperty(ref _seconds, value);
        }
    }

    public override void LoadModel(Dravavik.Configuration.Models.Action action)
    {
        ClearRegistries();
        _action = action;

        if (!string.IsNullOrWhiteSpace(action.Data.Seconds))
        {
            // Parses an xs:duration; hours and larger parts carry into minutes, e.g. "PT1H2M3S"
            // gives 62 and 3.
            var ts = XmlConvert.ToTimeSpan(action.Data.Seconds);
            Minutes = (int)ts.TotalMinutes;
            // The setter ignores a zero seconds part: "PT2M" gives Minutes 2 and leaves Seconds at
            // its prior value.
            Seconds = ts.Seconds;
        }

        SetError(Seconds == 0, false);

        RegisterChanges();
    }

    public override ActionModel GetModel()
    {
        // Minutes above 59 carry into hours: Minutes 62 and Seconds 3 give "PT1H2M3S".
        var strTs = XmlConvert.ToString(new TimeSpan(0, Minutes, Seconds));
        return new ActionModel
        {
            Type = Type,
            Data = new PauseActionModel
            {
                Seconds = strTs
            }
        };
    }

    private void RegisterChanges()
    {
        var oldSecs = Seconds;
        var oldMins = Minutes;
        RegisterProp(nameof(Seconds), () => Seconds != oldSecs);
        RegisterProp(nameof(Minutes), () => Minutes != oldMins);
    }

    public override void Reset()
    {
        if (_action == null)
        {
            Minutes = 0;
            Seconds = 1;
        }
        
        // Captured before base.Reset, so the reload decision uses the state from before resetting.
        var isDirty = IsDirty;
        base.Reset();

        if (isDirty && _action != null)
        {
            // Re-reads the saved duration and registers fresh baselines.
            LoadModel(_action);
        }
    }

    public override void Dispose()
    {
        _action = null;
        base.Dispose();
    }
}
