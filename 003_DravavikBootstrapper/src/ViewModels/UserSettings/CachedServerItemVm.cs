/*
 * Edits one cached server entry while keeping the last committed values in a separate CachedServer
 * model. LoadModel fills both. AcceptCommand validates the required server name, user name and
 * password, and copies the edits into the model only when they pass. CancelCommand copies the
 * model back into the editable properties. Validation messages sit in a per-property dictionary
 * exposed through INotifyDataErrorInfo, and an entry left fully blank on accept or cancel goes to
 * DeleteRequestCommand instead of being validated.
 */
using System.Collections;
using System.ComponentModel;
using System.Windows.Input;
using Dravavik.Common.Contracts;
using Prism.Commands;
using Prism.Events;
using Dravavik.Common.Models.App.UserSettings;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Bootstrapper.ViewModels.UserSettings;

public class CachedServerItemVm : ChangeNotifier, INotifyDataErrorInfo
{
    /// <summary>
    /// A key exists only while its list holds a message: AddError creates and fills the list in one
    /// call, and ClearErrors drops the whole key. So any key present means an error.
    /// </summary>
    private readonly Dictionary<string, List<string>> _errorsByPropertyName = new Dictionary<string, List<string>>();
    /// <summary>
    /// Holds the committed values, written by LoadModel and by a passing accept, and read back by
    /// cancel. GetModel returns this same instance.
    /// </summary>
    private readonly CachedServer _model = new CachedServer();
    
    private string _friendlyName;
    private string _serverName;
    private string _userName;
    private string _password;
    
    private bool _isEditing;
    private bool _isSelected;

    private ICommand _acceptCommand;
    private ICommand _cancelCommand;
    /// <summary>
    /// The model is filled from the properties just set, so both start equal. SetError gets true if
    /// any required field is blank.
    /// </summary>
    public void LoadModel(CachedServer cachedServer)
    {
        FriendlyName = cachedServer.FriendlyName;
        ServerName = cachedServer.ServerName;
        Username = cachedServer.UserName;
        Password = cachedServer.Password;

        _model.FriendlyName = FriendlyName;
        _model.ServerName = ServerName;
        _model.UserName = Username;
        _model.Password = Password;
            
        RegisterProp();
        SetError(string.IsNullOrWhiteSpace(ServerName) || string.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(Password));
    }
    
    /// <summary>
    /// The locals capture the load-time values, so each predicate compares the current property
    /// against them, ignoring case: loading "srv1" and then typing "SRV1" reports no change.
    /// </summary>
    private void RegisterProp()
    {
        var fn = FriendlyName;
        RegisterProp(nameof(FriendlyName), () => !string.Equals(fn, FriendlyName, StringComparison.OrdinalIgnoreCase));
        
        var sn = ServerName;
        RegisterProp(nameof(ServerName), () => !string.Equals(sn, ServerName, StringComparison.OrdinalIgnoreCase));
            
        var un = Username;
        RegisterProp(nameof(Username), () => !string.Equals(un, Username, StringComparison.OrdinalIgnoreCase));
            
        var pw = Password;
        RegisterProp(nameof(Password), () => !string.Equals(pw, Password, StringComparison.OrdinalIgnoreCase));
    }
        
    public CachedServer GetModel()
    {
        return _model;
    }

    public string FriendlyName
    {
        get => _friendlyName;
        set => SetProperty(ref _friendlyName, value);
    }
    
    public string ServerName
    {
        get => _serverName;
        set => SetProperty(ref _serverName, value);
    }
        
    public string Username
    {
        get => _userName;
        set => SetProperty(ref _userName, value);
    }
        
    public string Password
    {
        get => _password;
        set => SetProperty(ref _password, value);
    }
        
    public bool IsEditing
    {
        get => _isEditing;
        // Only entering edit mode calls SetError(true) here; on leaving, accept and cancel make
        // their own SetError call.
        set => SetProperty(ref _isEditing, value, () =>
        {
            if (_isEditing)
            {
                SetError(true);
            }
        });
    }
        
    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }
    
    public ICommand DeleteRequestCommand { get; set; }

    public ICommand AcceptCommand => _acceptCommand ?? (_acceptCommand = new DelegateCommand(ExecuteAcceptCommand));
        
    /// <summary>
    /// A fully blank entry skips validation and is handed to DeleteRequestCommand. Otherwise the
    /// model changes only when validation passes, and edit mode stays on while errors remain.
    /// Example: ServerName "host", Username "admin" and an empty password give one Password error,
    /// an unchanged model and IsEditing true.
    /// </summary>
    private void ExecuteAcceptCommand()
    {
        if (string.IsNullOrWhiteSpace(ServerName) && string.IsNullOrWhiteSpace(Username) && string.IsNullOrWhiteSpace(Password))
        {
            SetError(false);
            DeleteRequestCommand?.Execute(this);
            return;
        }
            
        var hasErrors = ValidateErrors();
        if (!hasErrors)
        {
            _model.FriendlyName = FriendlyName;
            _model.ServerName = ServerName;
            _model.UserName = Username;
            _model.Password = Password;
        }
        IsEditing = hasErrors;
        SetError(IsEditing);
    }

    public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DelegateCommand(ExecuteCancelCommand));
        
    /// <summary>
    /// An entry whose committed fields are all blank, such as one never accepted with data, is
    /// removed on cancel. Otherwise, revalidating the restored values clears messages left by the
    /// discarded edits, and edit mode stays on only if the committed values have a blank.
    /// </summary>
    private void ExecuteCancelCommand()
    {
        FriendlyName = _model.FriendlyName;
        ServerName = _model.ServerName;
        Username = _model.UserName;
        Password = _model.Password;
        if (string.IsNullOrWhiteSpace(ServerName) && string.IsNullOrWhiteSpace(Username) && string.IsNullOrWhiteSpace(Password))
        {
            SetError(false);
            DeleteRequestCommand?.Execute(this);
            return;
        }

        IsEditing = ValidateErrors();
        SetError(IsEditing);
    }
        
    /// <summary>
    /// FriendlyName is optional, and the other three fields are checked separately, so two blanks
    /// give two keyed messages. Returns true when any message remains.
    /// </summary>
    private bool ValidateErrors()
    {
        if (string.IsNullOrWhiteSpace(ServerName))
        {
            AddError(nameof(ServerName), "IP Address cannot be empty!");
        }
        else
        {
            ClearErrors(nameof(ServerName));
        }

        if (string.IsNullOrWhiteSpace(Username))
        {
            AddError(nameof(Username), "Username cannot be empty!");
        }
        else
        {
            ClearErrors(nameof(Username));
        }

        if (string.IsNullOrWhiteSpace(Password))
        {
            AddError(nameof(Password), "Password cannot be empty!");
        }
        else
        {
            ClearErrors(nameof(Password));
        }

        return _errorsByPropertyName.Any();
    }

    /// <summary>
    /// ErrorsChanged fires only when a key was really removed, so revalidating an already valid
    /// field raises nothing.
    /// </summary>
    private void ClearErrors(string propertyName)
    {
        if (!_errorsByPropertyName.ContainsKey(propertyName))
        {
            return;
        }
        _errorsByPropertyName.Remove(propertyName);
        OnErrorsChanged(propertyName);
    }

    /// <summary>
    /// A repeated message is neither stored nor announced, so accepting the same blank field again
    /// keeps one entry.
    /// </summary>
    private void AddError(string propertyName, string error)
    {
        if (!_errorsByPropertyName.ContainsKey(propertyName))
        {
            _errorsByPropertyName[propertyName] = new List<string>();
        }

        if (!_errorsByPropertyName[propertyName].Contains(error))
        {
            _errorsByPropertyName[propertyName].Add(error);
            OnErrorsChanged(propertyName);
        }
    }
    
    /// <summary>
    /// A blank name and a property without messages both return null; otherwise the dictionary's
    /// own list is returned.
    /// </summary>
    public IEnumerable GetErrors(string? propertyName)
    {
        if (string.IsNullOrWhiteSpace(propertyName) || !_errorsByPropertyName.TryGetValue(propertyName, out var error))
        {
            return null;
        }

        return error;
    }

    public bool HasErrors => _errorsByPropertyName.Any();

    public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
    
    private void OnErrorsChanged(string propertyName)
    {
        ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
    }
}
