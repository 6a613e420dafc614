/*
 * Base for dashboard pages. Subclasses set the metadata (type, name, icon, order, status), and the
 * class holds the compact and selection flags. Its load hook runs each time a page becomes
 * selected.
 */
using Dravavik.Common.UI.ViewModels;
using Dravavik.Dashboard.Models;

namespace Dravavik.Dashboard.ViewModels;

public class ContentVm : LocaleVm
{
    private bool _isCompact;
    public ContentVm()
    {
        // Init runs from the base constructor, before any subclass constructor body. Values such
        // as Order or DisplayName are therefore not yet set when it executes.
        Init();
    }
    public ContentType ContentType { get; protected set; }
    public string DisplayName { get; protected set; }
    public string IconKey { get; protected set; }

    public bool IsCompact
    {
        get => _isCompact;
        set => SetProperty(ref _isCompact ,value);
    }

    private bool _isMasterVm;
    
    
    public bool IsMasterVm
    {
        get => _isMasterVm;
        set => SetProperty(ref _isMasterVm, value, OnMasterVmChange);
    }

    private bool _isSelected;
    
    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value, OnSelectionChange);
    }
    public int Order { get; protected set; }
    public HealthStatus Status { get; protected set; }
    
    protected virtual void OnLoad(){}
    protected virtual void OnMasterVmChange(){}

    protected virtual void OnSelectionChange()
    {
        if (IsSelected)
        {
            OnLoad();
        }
    }
}
