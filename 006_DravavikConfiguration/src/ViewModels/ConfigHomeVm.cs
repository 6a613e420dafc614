/*
 * Forwards section selections from a config option tree to a Navigate command that callers assign,
 * and passes section lists into that tree for display.
 */
using System.Collections.Generic;
using Prism.Commands;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.ViewModels;

namespace Dravavik.Configuration.ViewModels;
public class ConfigHomeVm : LocaleVm
{
    private ConfigOptionTreeVm _configOptionTreeVm;

    public DelegateCommand<ConfigSectionBaseVm> Navigate { get; set; }

    public ConfigHomeVm(ConfigOptionTreeVm configSectionTreeVm)
    {
        ConfigOptionTreeVm = configSectionTreeVm;
        // This replaces any select command already set on the tree, so every tree selection
        // reaches Navigate through ExecuteSelection.
        ConfigOptionTreeVm.SelectConfigCommand = new DelegateCommand<ConfigSectionBaseVm>(ExecuteSelection);
    }

    private void ExecuteSelection(ConfigSectionBaseVm o)
    {
        // Selections are silently dropped until Navigate is assigned.
        Navigate?.Execute(o);
    }

    public void Load(List<ConfigSectionBaseVm> configSectionVmList)
    {
      ConfigOptionTreeVm.LoadSection(configSectionVmList);
    }

    public ConfigOptionTreeVm ConfigOptionTreeVm
    {
        get => _configOptionTreeVm;
        set => SetProperty(ref _configOptionTreeVm, value);
    }
}
