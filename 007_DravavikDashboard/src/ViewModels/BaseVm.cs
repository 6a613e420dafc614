/*
 * Base for dashboard sub-panels, holding filter text, header and icon properties and empty virtual
 * hooks for subclasses to override. Changing FilterText or IsMasterVm calls the matching hook
 * after the new value is stored.
 */
using Dravavik.Common;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Dashboard.ViewModels;

public class BaseVm : LocaleVm
{
    /// <summary>
    /// Starts as an empty string, so readers never see null before the first edit.
    /// </summary>
    private string _filterText = string.Empty;
    public string FilterText
    {
        get => _filterText;
        set => SetProperty(ref _filterText, value,OnFilterTextChange);
    }

    private string _header;
    public string Header
    {
        get => _header;
        protected set => SetProperty(ref _header, value);
    }

    private string _iconKey;
    public string IconKey
    {
        get => _iconKey;
        protected set => SetProperty(ref _iconKey, value);
    }

    private bool _isMasterVm;
    public bool IsMasterVm
    {
        get => _isMasterVm;
        set => SetProperty(ref _isMasterVm, value, OnMasterVmChange);
    }
    
    public virtual void CleanUp() { }

    protected virtual void OnMasterVmChange() { }

    public virtual void Load(){ }

    public virtual void UnLoad() { }

    protected virtual void OnFilterTextChange() { }
    
}
