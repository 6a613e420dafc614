/*
 * Wraps one resource model as a selectable row of the digital input list. The list reads Name and
 * ResourceModel from it and sets IsMarked while filtering; the owner hands in SingleSelectCommand.
 */
using Newtonsoft.Json;
using Prism.Commands;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Configuration.ViewModels.Resources.DigitalInput;

/// <summary>
/// One digital input in the list of the digital input page.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class DigitalInputItemVm : ChangeNotifier, ISupportLazyLoading
{
    private ResourceModel _resourceModel;
    private bool _isSelected;
    private DelegateCommand<DigitalInputItemVm> _singleSelectCommand;

    public ResourceModel ResourceModel => _resourceModel;

    public string Name => _resourceModel?.Name;

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    /// <summary>
    /// Set by the list's filter.
    /// </summary>
    public bool IsMarked { get; set; }

    public DelegateCommand<DigitalInputItemVm> SingleSelectCommand
    {
        get => _singleSelectCommand;
        set => SetProperty(ref _singleSelectCommand, value);
    }

    /// <summary>
    /// Only the model is swapped and no change is raised for Name, so a binding already showing
    /// Name is not told of the new value.
    /// </summary>
    public void Load(ResourceModel resourceModel)
    {
        _resourceModel = resourceModel;
    }
}
