/*
 * Partner-resource section for facial recognition resources: the base class loads, edits and saves
 * them, and this class only supplies the resource type, title, icon, order and the navigation
 * context it answers to.
 */
using Dravavik.Common.Models;
using Dravavik.Common.Models.Configuration;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;

namespace Dravavik.Configuration.ViewModels.PartnerResources.FacialRecognition;

/// <summary>
/// The facial recognition resources of the partners.
/// </summary>
internal class FacialRecognitionConfigVm : PartnerResourceConfigBaseVm
{
    public FacialRecognitionConfigVm(IPartnerResourcesService partnerResourcesService, PartnerResourceTreeVm partnerResourceTreeVm)
        : base(partnerResourcesService, partnerResourceTreeVm, ResourceType.FacialRecognitionResource)
    {
        DisplayName = "Facial Recognition";
        IconKey = ConfigIconKeys.FacialRecognition;
        Order = 2;
    }

    public override bool CanHandle(object context)
    {
        return context is ConfigTypeEnum.FacialRecognition;
    }
}
