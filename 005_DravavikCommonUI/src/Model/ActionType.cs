/*
 * Seven action kinds; Default is 0, the value of an unset field.
 */
namespace Dravavik.Common.UI.Model;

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
