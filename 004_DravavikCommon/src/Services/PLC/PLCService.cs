/*
 * Receives PLC instructions over a web socket, decodes each into a PLCCommand, and then either
 * publishes it on CommandStream or posts it to the app server, depending on the flag set by
 * SendToAllClient. Socket text is pushed into a message subject whose subscriber, Process, parses
 * and routes it. A command that names a monitor is uploaded only when the authorization service
 * allows that monitor. Connect opens the socket once under an async lock, and ClearResources
 * resets that state. The class also manages keyboard-server interfaces and user credentials
 * through HTTP calls to a local endpoint.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Dravavik.Common.Contracts;
using Dravavik.Common.Contracts.PLC;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Notifications;
using Dravavik.Common.Models.PLC;
using Dravavik.Common.Models.PLC.Commands;
using Dravavik.Common.Models.Resources;

namespace Dravavik.Common.Services.PLC;

public class PLCService : IPLCService
{
    /// <summary>
    /// Set from the result of the socket's Connect; while true, later Connect calls skip
    /// connecting. ClearResources sets it back to false.
    /// </summary>
    private bool _isWsInitiated;
    private readonly IWebApiClient _webApiClient;
    private readonly IWebSocketClient _webSocketClient;
    private readonly IAuthZService _authZService;

    /// <summary>
    /// Commands handled locally are pushed here and exposed read-only as CommandStream.
    /// </summary>
    private readonly Subject<PLCCommand> _commandStream;
    /// <summary>
    /// Raw socket text is routed through this subject so that Process is its consumer.
    /// </summary>
    private readonly Subject<string> _messageStream;
    /// <summary>
    /// While false, the default, every decoded command is published locally and never uploaded;
    /// SendToAllClient sets it.
    /// </summary>
    private bool _isSentToAllClient;

    public IObservable<PLCCommand> CommandStream => _commandStream;

    public PLCService(IWebApiClient webApiClient, IWebSocketClient webSocketClient, IAuthZService authZService)
    {
        _webApiClient = webApiClient;
        _webSocketClient = webSocketClient;
        _authZService = authZService;
        _commandStream = new Subject<PLCCommand>();
        _messageStream = new Subject<string>();
        // Messages are processed in arrival order, one after another.
        _messageStream.Subscribe(Process);
        _webSocketClient.MessageReceived += _webSocketClient_MessageReceived;
    }

    /// <summary>
    /// Because the method is async void and has an empty catch, a parse, decode or upload exception
    /// drops that message without reaching the caller.
    /// </summary>
    private async void Process(string jsonStr)
    {
        try
        { 
            var jObject = JObject.Parse(jsonStr);
            var savedCmd = GetCommand(jObject);
            if(savedCmd is null)
                return;

            if (!HandledLocally(savedCmd))
            {
                // ControlMonitorNumbers is "ALL" when no MonitorNumber parameter exists. "ALL"
                // fails to parse, so that command is uploaded unconditionally, while "3" is
                // uploaded only if monitor 3 is allowed.
                if (int.TryParse(savedCmd.ControlMonitorNumbers, out int monitorNumber))
                {
                    if(_authZService.AllowControlledMonitors(monitorNumber))
                    {
                        await UploadPLCCommand(savedCmd);
                    }
                }
                else
                {
                    await UploadPLCCommand(savedCmd);
                }
            }
        }
        catch (Exception)
        {
        }
    }

    private void _webSocketClient_MessageReceived(object sender, string e)
    {
        _messageStream.OnNext(e);
    }

    /// <summary>
    /// Returns true after publishing whenever send-to-all is off; when it is on, nothing is
    /// published and Process uploads the command instead.
    /// </summary>
    private bool HandledLocally(PLCCommand command)
    {
        var operType = command.PLCRequestData.OperationType;
        if (_isSentToAllClient is not true)
        {
            _commandStream.OnNext(command);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns true only for MovePTZ commands.
    /// </summary>
    private bool FilterServerCommands(PLCCommand command)
    {
        if (command.PLCRequestData.OperationType == OperationType.MovePTZ)
            return true;

        return false;
    }

    /// <summary>
    /// Reads the first object in the ExtraData of the first event. A missing or empty Events array
    /// throws here and is caught in Process. MonitorNumber is matched case-insensitively and
    /// defaults to "ALL".
    /// </summary>
    private PLCCommand GetCommand(JObject jobject)
    {
        if (jobject?.Value<JArray>("Events")[0]["ExtraData"][0] is JObject obj &&  obj != null)
        {
            var data = obj.ToObject<PLCRequestData>();
            var monitorNumberParam = data.CommandParams?.FirstOrDefault(v => "MonitorNumber".EqualsIgnoreCase(v.Name))?.Value;

            var monitorNumber = monitorNumberParam ?? "ALL";

            return new PLCCommand() { ControlMonitorNumbers = monitorNumber, PLCRequestData = data };
        }

        return null;
    }

    /// <summary>
    /// Static, so one lock object is shared by every PLCService instance.
    /// </summary>
    private static readonly AsyncLock _syncObj = new AsyncLock();

    /// <summary>
    /// The result is the socket's IsConnected when the call returns. While _isWsInitiated stays
    /// true, further calls do not connect again.
    /// </summary>
    public async Task<bool> Connect()
    {
        await _syncObj.Lock(async () =>
        {
            if (_isWsInitiated is not true)
            {
                _isWsInitiated = await _webSocketClient.Connect();
            }
                
        });
        return _webSocketClient.IsConnected;
    }

    public void SendToAllClient(bool isSendToClient)
    {
        _isSentToAllClient = isSendToClient;
    }

    /// <summary>
    /// Failures are caught and ignored, so callers cannot tell whether the post succeeded.
    /// </summary>
    public async Task UploadPLCCommand(PLCCommand plcCommand)
    {
        try
        {
            var uri = $"/AppServer/api/v1/events/plc-instruction";

            await _webApiClient.PostAsync(uri, plcCommand, CancellationToken.None);
        }
        catch (Exception)
        {

        }
    }

    private PLCCommand GetCommand(SystemEvent v)
    {
        return GetCommand(v.GetObject()?.Value);
    }

    /// <summary>
    /// Resetting the flag lets the next Connect open the socket again.
    /// </summary>
    public void ClearResources()
    {
        _isWsInitiated = false;
        _webSocketClient.Close();
    }
    /// <summary>
    /// A blank response gives null; otherwise the JSON is deserialized, and malformed JSON throws
    /// to the caller.
    /// </summary>
    public async Task<DeviceOptions> GetDeviceOptions()
    {
        var uri = @$"http://localhost:8923/KbdServer/api/v1/interfaces/options";
        var res = await _webApiClient.GetAsync<string>(CancellationToken.None, uri).ConfigureAwait(false);
        if (string.IsNullOrWhiteSpace(res)) return null;

        return JsonConvert.DeserializeObject<DeviceOptions>(res);
    }

    public async Task<List<PLCInterfaceData>> GetInterfaceData()
    {
        var uri = $"http://localhost:8923/KbdServer/api/v1/interfaces";
        var res = await _webApiClient.GetAsync<string>(CancellationToken.None, uri).ConfigureAwait(false);
        if (string.IsNullOrWhiteSpace(res)) return null;

        return JsonConvert.DeserializeObject<List<PLCInterfaceData>>(res);
    }

    /// <summary>
    /// Blocks until all interfaces are processed in list order. Deleted items that have an Id are
    /// deleted, and items without an Id are posted as new. Existing items are deleted, their Id is
    /// cleared, and they are re-posted. The first failure stops the loop and is rethrown through
    /// GetResult.
    /// </summary>
    public void Save(List<PLCInterfaceData> plcInterfaces)
    {
        Task.Run(async () =>
        {
            foreach (var v in plcInterfaces)
            {
                if (v.IsDeleted)
                {
                    if (!string.IsNullOrWhiteSpace(v.Id)) await Delete(v);
                }
                else if (string.IsNullOrWhiteSpace(v.Id))
                {
                    await _webApiClient.RestfulPost<string>(@"http://localhost:8923", $"/KbdServer/api/v1/interfaces", v.GetPayload());
                }
                else
                {
                    await Delete(v);
                    v.Id = null;
                    await _webApiClient.RestfulPost<string>(@"http://localhost:8923", $"/KbdServer/api/v1/interfaces", v.GetPayload());
                }
            }
        }).GetAwaiter().GetResult();
    }

    /// <summary>
    /// A null interface or blank Id does nothing.
    /// </summary>
    public async Task Delete(PLCInterfaceData plcInterface)
    {
        if (string.IsNullOrWhiteSpace(plcInterface?.Id))
            return;

        await _webApiClient.RestfulDelete(@"http://localhost:8923", $"/KbdServer/api/v1/interfaces/" + plcInterface.Id);
    }

    /// <summary>
    /// Blank text, or JSON without an object-valued "Data" property, gives null; malformed JSON
    /// throws.
    /// </summary>
    private PLCCommand GetCommand(string data)
    {
        if (string.IsNullOrWhiteSpace(data)) return null;
        var jObject = JObject.Parse(data);
        if (jObject?.GetValue("Data") is JObject obj && obj != null)
        {
            return obj.ToObject<PLCCommand>();
        }
        return null;
    }

    /// <summary>
    /// Puts the Basic-encoded credentials, wrapped in a JSON object's Data property, to the users
    /// endpoint of the local keyboard server.
    /// </summary>
    public async Task SaveUser(string userName, string password)
    {
        string id = "00000000-0000-0000-0000-000000000001";
        var uri = $"/KbdServer/api/v1/users/{id}";
        var rPayload = Base64Encode(userName, password);
        var payload = new { Data = rPayload };

        string readyToSave = JsonConvert.SerializeObject(payload);
        await _webApiClient.RestfulPut<string>(@"http://localhost:8923", uri, readyToSave);
    }

    public string Base64Encode(string username, string password)
    {
        // For example, user "a" and password "b" join to "a:b", which as UTF-8 bytes encodes to
        // "Basic YTpi".
        var plainTextBytes = System.Text.Encoding.UTF8.GetBytes($"{username}:{password}");
        return "Basic " + Convert.ToBase64String(plainTextBytes);
    }
}
