/*
 * Door and card-reader events from access control, numbered by position: the Door members run 0 to
 * 8 and the reader members 9 to 22. Adding a member anywhere but the end renumbers the ones after
 * it.
 */
namespace Dravavik.Common.Models.VAX
{
    public enum AccessControlEventType
    {
        DoorUnlocked,
        DoorClosed,
        DoorLocked,
        DoorHeldOpen,
        DoorOpen,
        DoorForcedOpen,
        DoorModeOverrideDisabled,
        DoorModeOverrideEnabled,
        DoorModeOverrideEnabledWithAutoResume,
        ReaderWrongTimeZone,
        ReaderNoPrivilege,
        ReaderCardInvalid,
        ReaderCardValid,
        ReaderCardStartWorkingDateInvalid,
        ReaderCardLastWorkingDateInvalid,
        ReaderCardExpectPin,
        ReaderCardPinValid,
        ReaderCardMaster,
        ReaderPinIncorrect,
        ReaderSecurityLevelInvalid,
        DebugReaderUnknownCardFormat,
        ReaderApbViolatedNotAllowed,
        ReaderApbViolatedButAllowed,
    }
}
