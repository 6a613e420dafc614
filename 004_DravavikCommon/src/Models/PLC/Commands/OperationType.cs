/*
 * PLC command operations, each mapped by EnumMember to the text that serializers honouring that
 * attribute, such as DataContractSerializer, write and read. All but two members serialize as
 * their own name. Since that Value text is what appears in serialized output, renaming a member
 * leaves it unchanged while editing a Value string changes it.
 */
using System.Runtime.Serialization;

namespace Dravavik.Common.Models.PLC.Commands
{
    public enum OperationType
    {
        [EnumMember(Value = "SelectResource")]
        SelectResource,

        [EnumMember(Value = "SelectMonitor")]
        SelectMonitor,

        /// <summary>
        /// StopMonitor serializes as "ClearLayoutItem", not its own name, and reads back from that
        /// text; ClearMonitor below keeps its own distinct text.
        /// </summary>
        [EnumMember(Value = "ClearLayoutItem")]
        StopMonitor,

        [EnumMember(Value = "SelectLayout")]
        SelectLayout,

        [EnumMember(Value = "SelectLayoutItem")]
        SelectLayoutItem,

        [EnumMember(Value = "ClearMonitor")]
        ClearMonitor,

        [EnumMember(Value = "PausePlay")]
        PausePlay,

        [EnumMember(Value = "ChangeSpeed")]
        ChangeSpeed,

        [EnumMember(Value = "PlaySingleFrame")]
        PlaySingleFrame,

        [EnumMember(Value = "FullScreen")]
        FullScreen,

        [EnumMember(Value = "LensSpeed")]
        LensSpeed,

        [EnumMember(Value = "AutoIris")]
        AutoIris,

        [EnumMember(Value = "AutoPan")]
        AutoPan,

        [EnumMember(Value = "Aux")]
        Aux,

        [EnumMember(Value = "OpenIris")]
        OpenIris,

        [EnumMember(Value = "CloseIris")]
        CloseIris,

        [EnumMember(Value = "FocusFar")]
        FocusFar,

        [EnumMember(Value = "FocusNear")]
        FocusNear,

        [EnumMember(Value = "GotoPreset")]
        GotoPreset,

        [EnumMember(Value = "StopPTZ")]
        StopPTZ,

        /// <summary>
        /// PanAuto serializes as "PanSpeed", distinct from AutoPan, which serializes as "AutoPan"
        /// above.
        /// </summary>
        [EnumMember(Value = "PanSpeed")]
        PanAuto,

        [EnumMember(Value = "MovePTZ")]
        MovePTZ,

        [EnumMember(Value = "QuickPlayback")]
        QuickPlayback,

        [EnumMember(Value = "SetPreset")]
        SetPreset
    }
}
