/*
 * Turns event types into display labels and pulls quoted values out of XPath-like strings for the
 * camera recording settings views. GetEventTypeName maps each EventType through one switch,
 * usually appending the EventState name. It hands only the Unknown type to GetName, where the
 * SourceType decides the label. GetXpathValue is independent of the other two methods, and the
 * class holds no state; all three members are static.
 */
using System;
using Dravavik.Common.Models.Enums;

namespace Dravavik.Configuration.ViewModels.Settings.Devices.Camera.Generic.RecordingSettings.Helpers;

public class RecordingSettingsHelper
{
    /// <summary>
    /// Labels are built from interpolated enum names, so a state reads as its member name:
    /// MotionDetection with EventState.Start gives "Motion Detection Start". The sourceType
    /// argument matters only for EventType.Unknown.
    /// </summary>
    public static string GetEventTypeName(EventType eventType, EventState eventState, SourceType sourceType)
    {
        string eventName = "";
        switch (eventType)
        {
            case EventType.MotionDetection:
                eventName = $"Motion Detection {eventState}";
                break;
            case EventType.SensorState:
                // Only Start reads as Activated; every other EventState value, not just an end
                // state, yields "Sensor Deactivated".
                eventName = $"Sensor {(eventState == EventState.Start ? "Activated" : "Deactivated")}";
                break;
            case EventType.CarDetection:
                eventName = $"Car Detection {eventState}";
                break;
            // Some labels, such as this one and the communication-failure cases below, leave out
            // eventState entirely.
            case EventType.RecordingProblem:
                eventName = $"Recording Problem";
                break;
            case EventType.Relay:
                eventName = $"Relay {eventState}";
                break;
            case EventType.HumanDetection:
                eventName = $"Human Detection {eventState}";
                break;
            case EventType.IvLoitering:
                eventName = $"{EventType.VideoAnalytics}";
                break;
            case EventType.IvEnterExit:
                eventName = $"{EventType.PeopleCount}";
                break;
            case EventType.IvObjectLeft:
                eventName = $"{EventType.IvCrowd}";
                break;
            // IvCounting and Counting share the label "Line Crossing <state>", as do
            // IvObjectLeft2/ObjectLeft and IvObjectRemoveGone/ObjectRemoveGone, so a label alone
            // does not tell the two enum members apart.
            case EventType.IvCounting:
                eventName = $"Line Crossing {eventState}";
                break;
            case EventType.IvObjectLeft2:
                eventName = "Object left";
                break;
            case EventType.IvObjectRemoveGone:
                eventName = "Object Removed";
                break;
            case EventType.IvDensity:
                eventName = $"Density Detection {eventState}";
                break;
            case EventType.IvRapidMotion:
                eventName = $"Rapid Motion Detection {eventState}";
                break;
            case EventType.IvColorCastDetection:
                eventName = $"Color Cast Detection {eventState}";
                break;
            case EventType.IvDirectionMotion:
                eventName = $"Directional Motion {eventState}";
                break;
            case EventType.IvIllegalPark:
                eventName = $"Illegal Parking {eventState}";
                break;
            case EventType.IvDoubleLineCrossing:
                eventName = $"Double Line Crossing {eventState}";
                break;
            case EventType.IvFallDetection:
                eventName = $"Fall Detection {eventState}";
                break;
            case EventType.IvDuressDetection:
                eventName = $"Duress Detection {eventState}";
                break;
            case EventType.FaceDetection:
                eventName = $"Face Detection {eventState}";
                break;
            case EventType.AudioAbnormalDetection:
                eventName = $"Suspicious Sound {eventState}";
                break;
            case EventType.TdSceneChange:
                eventName = $"Temper Scene Changed {eventState}";
                break;
            case EventType.TdTooBlurry:
                eventName = $"Temper Image Too Blurry {eventState}";
                break;
            case EventType.TdTooDark:
                eventName = $"Temper Image Too Dark {eventState}";
                break;
            case EventType.TdTooBright:
                eventName = $"Temper Image Too Bright {eventState}";
                break;
            case EventType.Temperature:
                eventName = $"Temperature Warning {eventState}";
                break;
            case EventType.TemperatureAlarm:
                eventName = $"Temperature Alarm {eventState}";
                break;
            case EventType.TemperatureAdvanceAlarm:
                eventName = $"Section Alarm {eventState}";
                break;
            case EventType.TemperatureDifferenceAlarm:
                eventName = $"Temperature Difference Alarm {eventState}";
                break;
            case EventType.TemperatureDifferenceWarning:
                eventName = $"Temperature Difference Warning {eventState}";
                break;
            case EventType.AudioLevelDetection:
                eventName = $"Audio Level Detection {eventState}";
                break;
            case EventType.NvrCommunicationFailure:
                eventName = $"Nvr Communication failure";
                break;
            case EventType.ArchivingCommunicationFailure:
                eventName = $"Archiving Communication failure";
                break;
            case EventType.NASCommunicationFailure:
                eventName = $"NAS Communication failure";
                break;
            case EventType.OpenAlarmCount:
                eventName = $"Open Alarm Count {eventState}";
                break;
            case EventType.OperationDb:
                eventName = $"Operation database {eventState}";
                break;
            case EventType.CameraCommunicationFailure:
                eventName = $"Camera Communication failure";
                break;
            // Unknown is the only case whose text depends on sourceType; GetName decides it.
            case EventType.Unknown:
                eventName = $"{GetName(eventType, sourceType)}";
                break;
            case EventType.PartnerEventListenerDisconnected:
                eventName = $"Partner Event Listener Disconnected";
                break;
            // Camera and SocialDistance give just the state name, for example "Start", with no
            // type prefix.
            case EventType.Camera:
                eventName = $"{eventState}";
                break;
            case EventType.SocialDistance:
                eventName = $"{eventState}";
                break;
            case EventType.IvPeopleCount:
                eventName = "People Count";
                break;
            case EventType.VideoAnalytics:
                eventName = $"{EventType.VideoAnalytics}";
                break;
            case EventType.PeopleCount:
                eventName = $"{EventType.PeopleCount}";
                break;
            case EventType.IvCrowd:
                eventName = $"{EventType.IvCrowd}";
                break;
            case EventType.Counting:
                eventName = $"Line Crossing {eventState}";
                break;
            case EventType.ObjectLeft:
                eventName = "Object left";
                break;
            case EventType.ObjectRemoveGone:
                eventName = "Object Removed";
                break;
            // Any other member falls back to its enum name; an undefined numeric value prints as
            // its digits.
            default:
                eventName = eventType.ToString();
                break;

        }
        return eventName;
    }

    /// <summary>
    /// Returns a label for the given type; for Unknown it chooses by source, so an EventServer
    /// source reads as a camera failure and any other source as an NVR failure.
    /// </summary>
    private static string GetName(EventType eventType, SourceType sourceType)
    {
        if (eventType == EventType.Unknown)
        {
            if (sourceType != SourceType.EventServer)
                return "Nvr communication failure";
            return "Camera Communication failure";
        }

        return "Motion Detection";
    }

    public static string GetXpathValue(string val)
    {
        string value = val;

        // A null val throws at IndexOf; swallowing every exception makes any failure return val
        // unchanged, here null.
        try
        {
            // The +1 skips the opening quote; with no quote at all IndexOf returns -1, so start
            // becomes 0, never -1, and the test below rests on last.
            int start = val.IndexOf("'") + 1;
            int last = val.LastIndexOf("'");

            // With a single quote, last is one less than start, the length is -1 and Substring
            // throws; the catch then leaves value as the original string.
            if (start != -1 && last != -1)
            {
                // Two adjacent quotes give start equal to last and an empty result.
                value = val.Substring(start, last - start);
            }
        }
        catch (Exception)
        {
        }
        return value;
    }
}
