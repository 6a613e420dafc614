namespace Dravavik.Configuration.ViewModels.Resources.AudioChannels.AudioChannelSetting
{
    /// <summary>
    /// Base for one settings tab of an audio channel, which IConfigAvStrategyVisitor hosts.
    /// </summary>
    public abstract class SettingBaseVm : TabItemBaseVm
    {
    }
}
