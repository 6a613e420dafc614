/*
 * Builds the picture tab's sections from two service reads: the camera's picture-setting options
 * and its current picture setting. Only sections for which the camera reported values are kept,
 * and each kept section is tracked as a registered object. Saving clones the loaded setting, lets
 * every kept section write its part into the clone, and sends the clone; on success every
 * section's current values become the new baseline. When the neighbouring channels are passed as
 * metaInfo, the apply-to dialog is set up with Reload as its callback, and Reload rebuilds the
 * sections from the device.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Configuration;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.ViewModels.Resources.VideoChannels.VideoChannelSetting.PictureSetting;

/// <summary>
/// The picture tab: the sections of the camera's imaging settings that it reports (visual settings,
/// white balance, wide dynamic range, day/night). Each section runs the tab's SaveCommand as a value
/// changes, so the camera gets the change at once; the copy-to-other-channels dialog copies the image
/// settings.
/// </summary>
public class PictureSettingVm : SettingBaseVm
{
    private readonly IVideoChannelService _videoChannelService;
    private readonly IConfigService _configService;
    private readonly IConfigNotificationService _configNotificationService;
    private PictureSettingModel _pictureSetting;

    public PictureSettingVm(IVideoChannelService videoChannelService, IConfigService configService,
        IConfigNotificationService configNotificationService)
    {
        Header = "Picture";
        IconKey = ConfigIconKeys.Picture;
        _videoChannelService = videoChannelService;
        _configService = configService;
        _configNotificationService = configNotificationService;
        TrackErrors = true;
        ShowFooter = true;
    }

    /// <summary>
    /// The sections with at least one value reported by the camera.
    /// </summary>
    public ObservableCollection<PictureSettingSectionVm> Sections { get; } = [];

    public override async void InitSetting(ResourceModel resourceModel, object metaInfo)
    {
        try
        {
            base.InitSetting(resourceModel, metaInfo);
            if (resourceModel is null)
                return;

            AvStrategyVisitor.AcceptHost(this, resourceModel);
            ShowProgressSpinner();
            await LoadModel();
            // The apply-to dialog is configured only when metaInfo is a list of resources;
            // otherwise this tab has none.
            if (metaInfo is List<ResourceModel> resources)
            {
                ConfigureApplyToDialog(_configService, _configNotificationService, resourceModel, resources, Reload);
                _applyAllSettingVm.LoadResources(resources, true);
            }
        }
        catch (Exception)
        {
            //ignored
        }
    }

    private void Reload()
    {
        // Runs the reload on the application dispatcher, since it replaces the bound Sections
        // collection. Without a running application nothing happens.
        Application.Current?.Dispatcher?.Invoke(async () => await LoadModel());
    }

    private async Task LoadModel()
    {
        var id = _resourceModel.Id.ToString();
        var options = await _videoChannelService.GetPictureSettingOptions(id);
        _pictureSetting = await _videoChannelService.GetPictureSetting(id);

        // Old sections are unregistered and disposed before new ones are built, so a rebuild does
        // not leave earlier sections tracked.
        ClearSections();
        PictureSettingSectionVm[] sections = [new VisualSettingsSectionVm(), new WhiteBalanceSectionVm(), new WideDynamicRangeSectionVm(), new DayNightSectionVm()];
        foreach (var section in sections)
        {
            section.LoadModel(options, _pictureSetting);
            // A section with no value reported by the camera is disposed and never shown. For
            // example, a camera that reports no white-balance values gets no white-balance
            // section.
            if (!section.IsStateValid)
            {
                section.Dispose();
                continue;
            }
            // Only kept sections get the tab's command, so a value change in any shown section
            // reaches the tab's save.
            section.SaveCommand = SaveCommand;
            Sections.Add(section);
            RegisterObject(section);
        }
        SetDirty(false);
    }

    private void ClearSections()
    {
        foreach (var section in Sections)
        {
            RegisterObject(section, true);
            section.Dispose();
        }
        Sections.Clear();
    }

    /// <summary>
    /// Writes every section into a copy of the loaded settings, so the parts no section edits go back
    /// as they came.
    /// </summary>
    public override async Task<bool> Save(bool suppressSpinner)
    {
        if (_pictureSetting is null)
            return false;

        ShowGlobalSpinner = !suppressSpinner;
        var model = _pictureSetting.CloneToType<PictureSettingModel>();
        foreach (var section in Sections)
        {
            // Each section writes its own values into the clone, in the order the sections were
            // added.
            section.GetModel(model);
        }

        var result = await _videoChannelService.UpdatePictureSetting(_resourceModel.Id.ToString(), model);
        if (result)
        {
            ResetChangeStatus();
            await _auditLogger.Log("ConfigVideoChannel", "Modification", "Update", $"Picture settings changed for {_resourceModel?.Name}");
        }
        ShowGlobalSpinner = false;
        return result;
    }

    public override void ResetChangeStatus()
    {
        foreach (var section in Sections)
        {
            // Each section takes its current values as its new baseline and registers its
            // properties again before the tab's own baseline is reset.
            section.ResetChangeStatus();
            section.RegisterProp();
        }
        base.ResetChangeStatus();
        SetDirty(false);
    }

    public override void Reset()
    {
        foreach (var section in Sections)
        {
            // Each section restores its stored values, and the restored state then becomes the
            // baseline.
            section.Reset();
        }
        ResetChangeStatus();
    }

    public override void Dispose()
    {
        // Sections are unregistered and disposed before the base is disposed.
        ClearSections();
        base.Dispose();
    }
}
