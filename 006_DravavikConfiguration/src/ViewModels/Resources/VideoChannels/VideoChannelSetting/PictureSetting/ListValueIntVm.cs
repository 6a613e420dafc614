/*
 * Holds an integer picture setting picked from a list of options. The constructor assigns the
 * backing field _value and sets both CanEnable and IsEnabled from hasValidDetails.
 */
using System.Collections.Generic;

namespace Dravavik.Configuration.ViewModels.Resources.VideoChannels.VideoChannelSetting.PictureSetting;

public class ListValueIntVm : BindableBaseVm<int>
{
    public List<int> Items { get; } = [];

    public ListValueIntVm(string titleKey, List<int> items, int value, bool hasValidDetails)
    {
        TitleKey = titleKey;
        _value = value;
        Items = items;
        CanEnable = hasValidDetails;
        IsEnabled = hasValidDetails;
    }
}
