/*
 * Checks two static helpers of the recording settings page: one turns an event type and its state
 * into a readable condition name, and the other pulls an XPath out of a listener string.
 */
using Dravavik.Common.Models.Enums;
using Dravavik.Configuration.ViewModels.Settings.Devices.Camera.Generic.RecordingSettings.Helpers;
using Xunit;

namespace Dravavik.Tests.Configuration;

public class RecordingSettingsHelperTests
{
    [Fact]
    public void EventConditionNamesFollowTheEventAndItsState()
    {
        // The source type is Unknown in every case, so only the event and its state choose the
        // name.
        Assert.Equal("Sensor Activated", RecordingSettingsHelper.GetEventTypeName(EventType.SensorState, EventState.Start, SourceType.Unknown));
        Assert.Equal("Sensor Deactivated", RecordingSettingsHelper.GetEventTypeName(EventType.SensorState, EventState.Off, SourceType.Unknown));
        Assert.Equal("Density Detection On", RecordingSettingsHelper.GetEventTypeName(EventType.IvDensity, EventState.On, SourceType.Unknown));
    }

    [Fact]
    public void ListenerXPathIsTakenBetweenTheQuotesOrLeftAsIs()
    {
        Assert.Equal("/event/name", RecordingSettingsHelper.GetXpathValue("XPath='/event/name'"));
        // With no closing quote, the input comes back whole rather than cut short.
        Assert.Equal("XPath='broken", RecordingSettingsHelper.GetXpathValue("XPath='broken"));
    }
}
