/*
 * Holds an LPR partner's name and event port as editable text, setting them through SetProperty,
 * and builds an LPRPartnerModel from them with fixed partner and type ids when GetPartner is
 * called.
 */
#region

using System;
using Dravavik.Configuration.Models;

#endregion




namespace Dravavik.Configuration.ViewModels.NetworkDevices.IntegrationPartners;

internal class LprPartnerInfoVm : PartnerInfoVm
{
    private string _name;

    public String Name
    {
        get => _name;
        set => SetProperty(ref _name, value);
    }


    /// <summary>
    /// Kept as text; it is parsed into a number only when GetPartner builds the model.
    /// </summary>
    private string _eventPort;

    public string EventPort
    {
        get => _eventPort;
        set => SetProperty(ref _eventPort, value);
    }

    public override string PartnerType => "LPR";

    /// <summary>
    /// An event port that is no number is sent as 0.
    /// </summary>
    public override PartnerModel GetPartner() => new LPRPartnerModel
    {
        ExternalEventListenerPort = int.TryParse(EventPort, out var port) ? port : 0,
        Name = Name,
        PartnerId = "00000000-0000-0000-0000-000000000006",
        PartnerTypeId = "00000000-0000-0000-0000-000000000002"
    };
}
