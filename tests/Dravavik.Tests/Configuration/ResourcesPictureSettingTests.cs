/*
 * Tests the picture setting view models. SettingSectionHelper's factories build slider and list
 * items that carry an IsEnabled flag. DayNightSectionVm loads options and a stored model, exposes
 * its editors through Items, and returns a model from GetModel. The day/night tests follow one
 * section through load, edits, Reset and ResetChangeStatus, checking the dirty flag and the saved
 * values after each step.
 */
using Dravavik.Common.Models.Configuration;
using Prism.Commands;
using Dravavik.Configuration.ViewModels.Resources.VideoChannels.VideoChannelSetting.PictureSetting;
using Xunit;

namespace Dravavik.Tests.Configuration;

public class ResourcesPictureSettingTests
{
    [Fact]
    public void ASliderIsUsableOnlyWithAValueInsideARisingRange()
    {
        Assert.True(SettingSectionHelper.GetMinMaxVm("brightness", new MinMaxModel { Min = 0, Max = 100 }, 50).IsEnabled);
        // A range whose Min equals Max leaves the slider disabled, and so does a null current
        // value; a list with a single choice is disabled as well.
        Assert.False(SettingSectionHelper.GetMinMaxVm("brightness", new MinMaxModel { Min = 10, Max = 10 }, 10).IsEnabled);
        Assert.False(SettingSectionHelper.GetMinMaxVm("brightness", new MinMaxModel { Min = 0, Max = 100 }, null).IsEnabled);
        Assert.False(SettingSectionHelper.GetListValueVm("mode", ["ON"], "ON").IsEnabled);
    }

    [Fact]
    public void DayNightBoundariesAreEditedAndSavedOnlyWhileTheFilterModeIsOn()
    {
        var section = new DayNightSectionVm();
        var options = new PictureSettingOptionsModel
        {
            DayNight = new DayNightOption
            {
                IRCutFilterModes = ["ON", "OFF", "AUTO"],
                BoundaryType = ["Common", "ToOn"],
                BoundaryOffset = new MinMaxModel { Min = 0, Max = 1 }
            }
        };
        var stored = new PictureSettingModel
        {
            DayNight = new DayNight
            {
                IRCutFilterMode = "OFF",
                IRCutFilterAutoAdjustment = [new IRCutFilterAutoAdjustment { BoundaryType = "Common", BoundaryOffset = 0.5 }]
            }
        };
        section.LoadModel(options, stored);
        // The test takes Items[2] as the boundary offset slider and Items[0] as the filter mode
        // list, so it depends on that item order.
        var offset = (MinMaxVm)section.Items[2];
        Assert.False(offset.IsEnabled);

        offset.Value = 0.8;
        // While the mode is OFF, an offset edit marks nothing dirty and GetModel still returns the
        // stored 0.5.
        Assert.False(section.IsDirty);
        Assert.Equal(0.5, ((DayNight)section.GetModel(null)).IRCutFilterAutoAdjustment[0].BoundaryOffset);

        ((ListValueVm)section.Items[0]).Value = "ON";
        Assert.True(offset.IsEnabled);
        Assert.True(section.IsDirty);
        Assert.Equal(0.8, ((DayNight)section.GetModel(null)).IRCutFilterAutoAdjustment[0].BoundaryOffset);

        section.Reset();
        Assert.Equal("OFF", section.IRCutFilterMode);
        Assert.Equal(0.5, section.BoundaryOffset);
        Assert.False(section.IsDirty);
    }

    [Fact]
    public void ADayNightSectionWithoutAStoredValueResetsAndKeepsSavingEdits()
    {
        var saves = 0;
        var section = new DayNightSectionVm { SaveCommand = new DelegateCommand(() => saves++) };
        var options = new PictureSettingOptionsModel
        {
            DayNight = new DayNightOption { IRCutFilterModes = ["ON", "OFF"], BoundaryType = ["Common"], BoundaryOffset = new MinMaxModel { Min = 0, Max = 1 } }
        };
        section.LoadModel(options, new PictureSettingModel());

        // cancel, then the change status reset that follows it and every save
        section.Reset();
        // The section was loaded from an empty PictureSettingModel, so after the reset the mode
        // stays null and the next edit still runs SaveCommand exactly once.
        section.ResetChangeStatus();
        Assert.Null(section.IRCutFilterMode);

        ((ListValueVm)section.Items[0]).Value = "ON";
        Assert.Equal(1, saves);
    }
}
