/*
 * Declares action plan kinds, action types and allowed content values, where each AllowedContent
 * member carries DisplayName, ResourceType and ResourceIcon attributes.
 */
namespace Dravavik.Common.Models
{
    public enum ActionPlanType
    {
        System,
        Trigger
    }

    public enum ActionType
    {
        Default,
        ApplyDewarpSettings,
        BookMarkUpdated,
        DefaultDewarpView,
        SwitchUrl,
        RecordingUpdated,
        ApplyMask
    }

    /// <summary>
    /// IMPORTANT!
    /// Changes to this list special flags like DisplayName, ResourceType and ResourceIcon should be reflect in Dravavik.Common.Utility\Classes\ModelExtensions.cs
    /// </summary>
    public enum AllowedContent
    {
        /// <summary>
        /// Each value is a single bit, so values combine with bitwise OR, for example Forms |
        /// Scripts = 0x01 | 0x10 = 0x11; because the enum has no Flags attribute, ToString on that
        /// combination gives 17 rather than member names. Every member uses StreamType.OpenUrl as
        /// its icon.
        /// </summary>
        [DisplayName("Form")]
        [ResourceType(ResourceType.Form)]
        [ResourceIcon(StreamType.OpenUrl)]
        Forms = 0x01,

        [DisplayName("Pointer Lock")]
        [ResourceType(ResourceType.PointerLock)]
        [ResourceIcon(StreamType.OpenUrl)]
        PointerLock = 0x02,

        [DisplayName("Pop Up")]
        [ResourceType(ResourceType.PopUp)]
        [ResourceIcon(StreamType.OpenUrl)]
        Popups = 0x04,

        [DisplayName("Same Orgin")]
        [ResourceType(ResourceType.SameOrigin)]
        [ResourceIcon(StreamType.OpenUrl)]
        SameOrigin = 0x08,

        [DisplayName("Scripts")]
        [ResourceType(ResourceType.Script)]
        [ResourceIcon(StreamType.OpenUrl)]
        Scripts = 0x10,

        [DisplayName("Top Navigation")]
        [ResourceType(ResourceType.TopNavigation)]
        [ResourceIcon(StreamType.OpenUrl)]
        TopNavigation = 0x20
    }
}
