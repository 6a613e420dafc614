/*
 * Abstract base for module view models. It adds module name and header key, a tab-click command
 * whose handler subclasses override, visibility, licensing flags and a warning state on top of the
 * locale support. A change to the license-expired flag calls a virtual hook that subclasses can
 * use.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Prism.Commands;
using Prism.Mvvm;
using Dravavik.Common.Models;

namespace Dravavik.Common.UI.ViewModels;

public abstract class ViewModelBase : LocaleVm
{
    private ICommand _tabClickedCommand;
    private bool _isVisible;
    private bool _isLicenseExpired;
    /// <summary>
    /// Starts as licensed until a caller sets it otherwise.
    /// </summary>
    private bool _isLicensed = true;
    private WarningType _errowWarningInfo;

    #region Public Fields

    public abstract string ModuleName { get; set; }
    public abstract string ModuleHeaderKey { get; set; }
    public virtual bool ActiveTab { get; set; }
    #endregion

    #region Commands

    /// <summary>
    /// Created on first access and reused; the default handler does nothing.
    /// </summary>
    public ICommand TabClickedCommand => _tabClickedCommand ?? (_tabClickedCommand = new DelegateCommand(ExecuteTabClickedCommand));

    protected virtual void ExecuteTabClickedCommand()
    {
    }


    #endregion

    public bool IsVisible
    {
        get => _isVisible;
        set => SetProperty(ref _isVisible, value);
    }

    public bool IsLicenseExpired
    {
        get => _isLicenseExpired;
        // OnLicenseExpiry runs only when the flag actually changes, in either direction, so
        // subclasses must check IsLicenseExpired themselves.
        set => SetProperty(ref _isLicenseExpired, value, OnLicenseExpiry);
    }

    public bool IsLicensed { get => _isLicensed; set => SetProperty(ref _isLicensed, value); }

    protected virtual void OnLicenseExpiry()
    {
    }

    public WarningType ErrowWarningInfo { get => _errowWarningInfo; set => SetProperty(ref _errowWarningInfo, value); }
}
