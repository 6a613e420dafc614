/*
 * Runs keypad messages from TestServer's notification socket through PLCService and
 * PLCCommandSource into the stream of one command type. KeypadMessage serializes the socket text,
 * and Join wires PLCService to a WebSocketClient for the same server settings. TestServer sends
 * each text added to SocketMessages to the connected socket client. The second test switches the
 * service to sending to all clients and looks for the server post instead.
 */
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Dravavik.Common.Contracts.PLC;
using Dravavik.Common.Models.PLC.Commands;
using Dravavik.Common.Services;
using Dravavik.Common.Services.PLC;
using Newtonsoft.Json;
using Xunit;

namespace Dravavik.Tests.Common;

/// <summary>
/// The keypad path as the program joins it: the notification socket -> PLCService ->
/// PLCCommandSource -> the translators -> the stream of one command type.
/// </summary>
public class PlcCommandPathTests
{
    /// <summary>
    /// Produces
    /// {"Events":[{"ExtraData":[{"OperationType":...,"CommandParams":[{"Name":...,"Value":...}]}]}]};
    /// each parameter value stays a string, so the translators must parse numbers themselves.
    /// </summary>
    private static string KeypadMessage(string operation, params (string Name, string Value)[] parameters) =>
        JsonConvert.SerializeObject(new
        {
            Events = new[]
            {
                new { ExtraData = new[] { new { OperationType = operation, CommandParams = parameters.Select(p => new { p.Name, p.Value }) } } }
            }
        });

    /// <summary>
    /// The device list is empty, so commands can only come from the socket through PLCService.
    /// </summary>
    private static (PLCService Service, PLCCommandSource Source) Join(TestServer server)
    {
        var (webApiClient, config) = TestServer.Join(server.Address);
        var service = new PLCService(webApiClient, new WebSocketClient(config, new LoggerFactory()), null);
        // Only these two translators are wired, so only GotoPreset and StopPTZ messages can become
        // commands on this path.
        var translators = new List<IMessageTranslator<BaseCommand>> { new GoToPresetTranslator(), new StopPTZTranslator() };
        return (service, new PLCCommandSource(new List<IPLCDevice>(), translators, service));
    }

    [Fact]
    public async Task KeypadMessageReachesTheStreamOfItsCommandType()
    {
        using var server = new TestServer((_, _) => (404, ""));
        var (service, source) = Join(server);
        // FirstAsync().ToTask() subscribes at once, so the stream is listened to before Connect
        // and before the message is queued.
        var received = source.GetCommandStream<GotoPresetCommand>(0).FirstAsync().ToTask();

        Assert.True(await service.Connect());
        // Sends monitor 2, layout item 3 and preset 4 as text.
        server.SocketMessages.Add(KeypadMessage("GotoPreset", ("MonitorNumber", "2"), ("LayoutItemNumber", "3"), ("PresetNumber", "4")));

        // The wait is bounded at 10 s so a lost message fails the test instead of hanging it.
        var command = await received.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal((2, 3, 4), (command.MonitorNumber, command.LayoutItemNumber, command.PresetNumber));
        // The monitor number also survives as text in the underlying PLC command.
        Assert.Equal("2", command.PLCCommand.ControlMonitorNumbers);
    }

    [Fact]
    public async Task SentToAllClientsACommandGoesToTheServerInsteadOfTheLocalStream()
    {
        // Answers every request, including the instruction post, with 200 and "true".
        using var server = new TestServer((_, _) => (200, "true"));
        var (service, _) = Join(server);
        var local = service.CommandStream.FirstAsync().ToTask();
        // Switched on before the message arrives; the command is then expected to be posted rather
        // than raised locally.
        service.SendToAllClient(true);

        Assert.True(await service.Connect());
        server.SocketMessages.Add(KeypadMessage("StopPTZ", ("LayoutItemNumber", "1")));

        var deadline = DateTime.Now.AddSeconds(10);
        while (!server.Requests.Any(r => r.Path == "/AppServer/api/v1/events/plc-instruction") && DateTime.Now < deadline)
            await Task.Delay(50);
        // Single also checks that the command was posted exactly once.
        var posted = server.Requests.Single(r => r.Path == "/AppServer/api/v1/events/plc-instruction");
        // Without a MonitorNumber the command is meant for all monitors.
        Assert.Equal("ALL", JsonConvert.DeserializeObject<PLCCommand>(posted.Body).ControlMonitorNumbers);
        // The local stream received nothing by the time the post was seen.
        Assert.False(local.IsCompleted);
    }

    [Fact]
    public void TranslatorsRejectNumbersOutsideTheirRules()
    {
        // Builds a PLC command directly, skipping the socket and JSON.
        static PLCCommand Command(OperationType type, params (string Name, string Value)[] parameters) => new()
        {
            PLCRequestData = new PLCRequestData
            {
                OperationType = type,
                CommandParams = parameters.Select(p => new CommandParam { Name = p.Name, Value = p.Value }).ToList()
            }
        };

        var goToPreset = new GoToPresetTranslator();
        // A translator refuses commands of another operation type.
        Assert.False(goToPreset.CanTranslate(Command(OperationType.StopPTZ)));
        // Layout item and preset must be above zero; the monitor only has to be a number.
        Assert.Null(goToPreset.Translate(Command(OperationType.GotoPreset, ("MonitorNumber", "1"), ("LayoutItemNumber", "0"), ("PresetNumber", "2"))));
        // A non-numeric monitor number is rejected too.
        Assert.Null(goToPreset.Translate(Command(OperationType.GotoPreset, ("MonitorNumber", "x"), ("LayoutItemNumber", "1"), ("PresetNumber", "2"))));
        // Parameter names match regardless of case, and monitor 0 is accepted.
        Assert.NotNull(goToPreset.Translate(Command(OperationType.GotoPreset, ("monitornumber", "0"), ("LayoutItemNumber", "1"), ("PresetNumber", "2"))));
        // The direction is passed on as sent, a negative one too; a missing one drops the command.
        var singleFrame = new PlaySingleFrameTranslator(null);
        // A direction of -1 is kept as -1.
        Assert.Equal(-1, singleFrame.Translate(Command(OperationType.PlaySingleFrame, ("MonitorNumber", "1"), ("LayoutItemNumber", "1"), ("Direction", "-1"))).Direction);
        // Without a Direction the translator returns null.
        Assert.Null(singleFrame.Translate(Command(OperationType.PlaySingleFrame, ("MonitorNumber", "1"), ("LayoutItemNumber", "1"))));
    }
}
