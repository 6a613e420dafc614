/*
 * Holds a string picture setting picked from a list of options. The constructor assigns the
 * backing field _value and sets both CanEnable and IsEnabled from hasValidDetails.
 */
using System.Collections.Generic;

namespace Dravavik.Configuration.ViewModels.Resources.VideoChannels.VideoChannelSetting.PictureSetting;

public class ListValueVm : BindableBaseVm<string>
{
    public List<string> Items { get; } = [];

    public ListValueVm(string titleKey, List<string> items, string value, bool hasValidDetails)
    {
        TitleKey = titleKey;
        _value = value;
        Items = items;
        CanEnable = hasValidDetails;
        IsEnabled = hasValidDetails;
    }
}
