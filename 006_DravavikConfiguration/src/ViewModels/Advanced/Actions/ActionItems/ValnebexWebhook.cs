/*
 * Edits a webhook action: LoadModel copies the saved URL, port and API key into bindable
 * properties and records them as a baseline for change tracking, and GetModel builds a new webhook
 * model from the current values. Each setter revalidates, and Reset either blanks the fields or
 * reloads the saved action.
 */
using System;
using System.Text.Json;
using Dravavik.Configuration.Models.Rules;


namespace Dravavik.Configuration.ViewModels.Advanced.Actions.ActionItems;

public class ValnebexWebhook : ActionItemBase
{
    private Models.Action _action;
    private string _apiKey;
    private string _url;
    private int? _port;

    public ValnebexWebhook()
    {
        Type = "WebHookAction";
        Text = "Valnebex WebHook";
    }

    public string ApiKey
    {
        get => _apiKey;
        set => SetProperty(ref _apiKey, value, ValidateError);
    }

    public string Url
    {
        get => _url;
        set => SetProperty(ref _url, value, ValidateError);
    }
    public int? Port
    {
        get => _port;
        set => SetProperty(ref _port, value, ValidateError);
    }

    public override void LoadModel(Models.Action action)
    {
        ClearRegistries();
        _action = action;
        // A saved action without a port loads as 0 rather than null.
        Port = action.Data.Port ?? default;
        Url = action.Data.WebHookUrl;
        ApiKey = action.Data.APIKey;
        RegisterChanges();
    }
    public override ActionModel GetModel()
    {
        return new ActionModel
        {
            Type = Type,
            Data = new WebHookActionModel
            {
                WebHookUrl = Url,
                Port = Port ?? default,
                APIKey = ApiKey
            }
        };
    }

    /// <summary>
    /// An error is flagged only when URL and API key are both blank; either one alone passes.
    /// </summary>
    private void ValidateError()
    {
        SetError(string.IsNullOrWhiteSpace(Url) && string.IsNullOrWhiteSpace(ApiKey), false);
    }

    private void RegisterChanges()
    {
        var key = ApiKey;
        var url = Url;
        var port = Port;
        // The load-time values are captured in locals so each check compares against them. URL and
        // key compare case-insensitively, so a case-only edit does not count as a change.
        RegisterProp(nameof(ApiKey), () => !string.Equals(ApiKey, key, StringComparison.OrdinalIgnoreCase));
        RegisterProp(nameof(Url), () => !string.Equals(Url, url, StringComparison.OrdinalIgnoreCase));
        RegisterProp(nameof(Port), () => Port != port);
    }

    public override void Reset()
    {
        if (_action == null)
        {
            ApiKey = string.Empty;
            Url = string.Empty;
            Port = default;
        }

        // IsDirty is read before base.Reset runs; only a dirty item with a saved action is
        // reloaded.
        var isDirty = IsDirty;
        base.Reset();

        if (isDirty && _action != null)
        {
            LoadModel(_action);
        }
    }
    public override void Dispose()
    {
        _action = null;
        base.Dispose();
    }

}
