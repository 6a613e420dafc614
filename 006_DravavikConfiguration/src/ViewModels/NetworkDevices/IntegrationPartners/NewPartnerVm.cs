using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.IntegrationPartners;

/// <summary>
/// The add-partner dialog of the Integration Partners section: the kind of partner with its form, and the
/// recorder it is added under. Create posts the form's model through IPartnerService.CreatePartner; the new
/// row comes with the server's partner notification.
/// </summary>
internal class NewPartnerVm : LocaleVm
{
    private readonly IPartnerService _partnerService;
    private PartnerInfoVm _selectedForm;
    private Nvr _selectedNvr;
    private string _errorMessage;

    public NewPartnerVm(IPartnerService partnerService, IEnumerable<Nvr> nvrs)
    {
        _partnerService = partnerService;
        Nvrs = nvrs?.ToList() ?? [];
        _selectedNvr = Nvrs.FirstOrDefault();
        _selectedForm = Forms[0];
    }

    public List<PartnerInfoVm> Forms { get; } = [new ThermalPartnerInfoVm(), new VaxPartnerInfoVm(), new LprPartnerInfoVm()];

    public List<Nvr> Nvrs { get; }

    public PartnerInfoVm SelectedForm
    {
        get => _selectedForm;
        set => SetProperty(ref _selectedForm, value);
    }

    public Nvr SelectedNvr
    {
        get => _selectedNvr;
        set => SetProperty(ref _selectedNvr, value);
    }

    public string ErrorMessage
    {
        get => _errorMessage;
        set => SetProperty(ref _errorMessage, value);
    }

    /// <summary>
    /// True once the server answers with the new partner's id; otherwise its message is shown.
    /// </summary>
    public async Task<bool> Create()
    {
        if (SelectedNvr == null)
            return false;

        var response = await _partnerService.CreatePartner(SelectedForm.GetPartner(), SelectedNvr.Id);
        ErrorMessage = string.IsNullOrEmpty(response?.Id) ? response?.Message ?? _localeService?.GetLocaleString("integration_partner_error") : string.Empty;
        return !string.IsNullOrEmpty(response?.Id);
    }
}
