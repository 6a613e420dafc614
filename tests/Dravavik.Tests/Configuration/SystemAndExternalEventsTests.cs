/*
 * Tests that the external-events detail view model, loaded with a listener model, keeps the
 * listener's transport type and returns an edited path through GetModel.
 */
using Dravavik.Common.Models.App.UserSettings.Enums;
using Dravavik.Common.Models.Partners;
using Dravavik.Configuration.ViewModels.Advanced.ExternalEvents;
using Xunit;

namespace Dravavik.Tests.Configuration;

public class SystemAndExternalEventsTests
{
    /// <summary>
    /// Builds a detail view model loaded (with true as LoadModel's first argument) from a listener
    /// named "door" on port 9000 with the given transport type and path.
    /// </summary>
    private static ExternalEventsConfigDetailVm Listener(string transportType, string path)
    {
        var detail = new ExternalEventsConfigDetailVm(null);
        detail.LoadModel(true, new EventItemVm { EventListener = new ExternalEventListener { Name = "door", TransportType = transportType, HttpUrlExtension = path, Port = 9000 } });
        return detail;
    }

    [Fact]
    public void SavedWebSocketListenerKeepsItsTransportType()
    {
        var detail = Listener("WebSocket", "events");

        Assert.Equal(StreamingProtocol.WebSocket, detail.SelectedTransportType);
        Assert.Equal("WebSocket", detail.GetModel().TransportType);
    }

    [Fact]
    public void EditedPathOfASavedListenerGoesIntoTheUpdate()
    {
        var detail = Listener("HTTP", "events");

        // The edit goes through the view model's HttpUrlExtention property, and GetModel must
        // carry it into the model's HttpUrlExtension.
        detail.HttpUrlExtention = "doors";

        Assert.Equal("doors", detail.GetModel().HttpUrlExtension);
    }
}
