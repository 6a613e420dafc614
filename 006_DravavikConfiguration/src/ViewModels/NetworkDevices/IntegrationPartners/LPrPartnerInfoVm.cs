#region

using System;

#endregion




namespace Dravavik.Configuration.ViewModels.NetworkDevices.IntegrationPartners;

internal class LprPartnerInfoVm : PartnerInfoVm
{
    private string _name;

    public String Name
    {
        get => _name;
        // SetProperty notifies bound views only when the value actually changes.
        set => SetProperty(ref _name, value);
    }


    private string _eventPort;

    public string EventPort
    {
        get => _eventPort;
        set => SetProperty(ref _eventPort, value);
    }
}
