using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.ViewModels.Maintenance;

/// <summary>
/// One server named in a backup file (the application server or an NVR); the restore pages' NVR
/// placeholder carries only a DisplayName.
/// </summary>
public class ServerVm : ChangeNotifier
{
    private string _displayName;

    public Server Server { get; private set; }

    public string DisplayName
    {
        get => _displayName;
        set => SetProperty(ref _displayName, value);
    }

    public void LoadModel(Server server)
    {
        Server = server;
        DisplayName = string.IsNullOrEmpty(server?.OriginalServerName) ? server?.OriginalServerHost : server.OriginalServerName;
    }
}
