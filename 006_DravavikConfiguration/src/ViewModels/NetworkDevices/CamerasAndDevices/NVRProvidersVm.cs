using System;
using Prism.Mvvm;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.CamerasAndDevices;

/// <summary>
/// A device provider of the chosen recorder, offered in the manual add form. A provider the licence
/// does not allow (Mobile) is listed disabled.
/// </summary>
public class NVRProvidersVm : BindableBase
{
    public Guid Id { get; set; }

    public string Name { get; set; }

    public bool Enabled
    {
        get;
        set => SetProperty(ref field, value);
    } = true;
}
