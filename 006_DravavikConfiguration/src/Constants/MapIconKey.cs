/*
 * Holds string constants naming the PNG files used as map icons, in three state sets: idle, active
 * and alarm. Each set lists the same twenty device and resource kinds, under numbered prefixes
 * from 01 to 13 with lettered variants such as 01A and 04B. An active or alarm file name is the
 * idle file name with Active or Alarm inserted before the .png extension. MapIconServerPath gives
 * the folder these files belong to.
 */
namespace Dravavik.Configuration.Constants
{
    /// <summary>
    /// The class is static and has only const members, so it is never instantiated and nothing in
    /// it changes at run time. C# copies const values into each calling assembly at compile time,
    /// so every assembly that uses a changed name must be rebuilt.
    /// </summary>
    public static class MapIconKey
    {
            // Idle Image
            public const string IdleMicrophoneImageName = "01_Microphone.png";
            /// <summary>
            /// The numbered prefix is part of each stored value, not just the order of this
            /// listing, so it must be kept when a name is edited.
            /// </summary>
            public const string IdleBulletCameraImageName = "01A_BulletCamera.png";
            public const string IdleMixedChannelImageName = "02_MixedChannel.png";
            public const string IdleA_DomeStaticCameraImageName = "02A_DomeStaticCamera.png";
            public const string IdleRelayoutputImageName = "03_Relayoutput.png";
            public const string IdleA_PTZDomeImageName = "03A_PTZDome.png";
            public const string IdleDigitalInputImageName = "04_DigitalInput.png";
            public const string Idle4BPTZDomeImageName = "04B_PTZDome.png";
            public const string IdleViewImageName = "05_View.png";
            public const string IdleA_360CameraImageName = "05A_360Camera.png";
            public const string IdleTourImageName = "06_Tour.png";
            public const string IdleA_MultiheadCameraImageName = "06A_MultiheadCamera.png";
            public const string IdleMAlarmRuleImageName = "07_AlarmRule.png";
            public const string IdleA_StandardStaticCameraImageName = "07A_StandardStaticCamera.png";
            public const string IdleDomeStaticCameraImageName = "08_DomeStaticCamera.png";
            public const string IdlePTZDomeImageName = "09_PTZDome.png";
            public const string IdlePTZDome2ImageName = "10_PTZDome2.png";
            public const string Idle360CameraImageName = "11_360Camera.png";
            public const string IdleMultiheadCameraImageName = "12_MultiheadCamera.png";
            public const string IdleStandardStaticCameraImageName = "13_StandardStaticCamera.png";

            // Active Image
            public const string ActiveMicrophoneImageName = "01_MicrophoneActive.png";
            /// <summary>
            /// Each Active constant has the same suffix as its Idle constant and adds Active before
            /// the extension, e.g. 05_View.png becomes 05_ViewActive.png.
            /// </summary>
            public const string ActiveBulletCameraImageName = "01A_BulletCameraActive.png";
            public const string ActiveMixedChannelImageName = "02_MixedChannelActive.png";
            public const string ActiveA_DomeStaticCameraImageName = "02A_DomeStaticCameraActive.png";
            public const string ActiveRelayoutputImageName = "03_RelayoutputActive.png";
            public const string ActiveA_PTZDomeImageName = "03A_PTZDomeActive.png";
            public const string ActiveDigitalInputImageName = "04_DigitalInputActive.png";
            public const string Active4BPTZDomeImageName = "04B_PTZDomeActive.png";
            public const string ActiveViewImageName = "05_ViewActive.png";
            public const string ActiveA_360CameraImageName = "05A_360CameraActive.png";
            public const string ActiveTourImageName = "06_TourActive.png";
            public const string ActiveA_MultiheadCameraImageName = "06A_MultiheadCameraActive.png";
            public const string ActiveMAlarmRuleImageName = "07_AlarmRuleActive.png";
            public const string ActiveA_StandardStaticCameraImageName = "07A_StandardStaticCameraActive.png";
            public const string ActiveDomeStaticCameraImageName = "08_DomeStaticCameraActive.png";
            public const string ActivePTZDomeImageName = "09_PTZDomeActive.png";
            public const string ActivePTZDome2ImageName = "10_PTZDome2Active.png";
            public const string Active360CameraImageName = "11_360CameraActive.png";
            public const string ActiveMultiheadCameraImageName = "12_MultiheadCameraActive.png";
            public const string ActiveStandardStaticCameraImageName = "13_StandardStaticCameraActive.png";

            // Alarm Image
            public const string AlarmMicrophoneImageName = "01_MicrophoneAlarm.png";
            /// <summary>
            /// Alarm names add Alarm before the extension in the same way, e.g.
            /// 01A_BulletCamera.png becomes 01A_BulletCameraAlarm.png.
            /// </summary>
            public const string AlarmBulletCameraImageName = "01A_BulletCameraAlarm.png";
            public const string AlarmMixedChannelImageName = "02_MixedChannelAlarm.png";
            public const string AlarmA_DomeStaticCameraImageName = "02A_DomeStaticCameraAlarm.png";
            /// <summary>
            /// This identifier is AlarmeRelayoutputImageName, not Alarm followed by the Idle
            /// suffix, so code that refers to it must use this exact spelling.
            /// </summary>
            public const string AlarmeRelayoutputImageName = "03_RelayoutputAlarm.png";
            public const string AlarmA_PTZDomeImageName = "03A_PTZDomeAlarm.png";
            public const string AlarmDigitalInputImageName = "04_DigitalInputAlarm.png";
            public const string Alarm4BPTZDomeImageName = "04B_PTZDomeAlarm.png";
            public const string AlarmViewImageName = "05_ViewAlarm.png";
            public const string AlarmA_360CameraImageName = "05A_360CameraAlarm.png";
            public const string AlarmTourImageName = "06_TourAlarm.png";
            public const string AlarmA_MultiheadCameraImageName = "06A_MultiheadCameraAlarm.png";
            /// <summary>
            /// The base name already contains AlarmRule, so adding the state gives
            /// 07_AlarmRuleAlarm.png, the same pattern as every other entry.
            /// </summary>
            public const string AlarmMAlarmRuleImageName = "07_AlarmRuleAlarm.png";
            public const string AlarmA_StandardStaticCameraImageName = "07A_StandardStaticCameraAlarm.png";
            public const string AlarmDomeStaticCameraImageName = "08_DomeStaticCameraAlarm.png";
            public const string AlarmPTZDomeImageName = "09_PTZDomeAlarm.png";
            public const string AlarmPTZDome2ImageName = "10_PTZDome2Alarm.png";
            public const string Alarm360CameraImageName = "11_360CameraAlarm.png";
            public const string AlarmMultiheadCameraImageName = "12_MultiheadCameraAlarm.png";
            public const string AlarmStandardStaticCameraImageName = "13_StandardStaticCameraAlarm.png";


            /// <summary>
            /// The path ends in a slash, so appending any name above gives a full icon path;
            /// MapIconServerPath + IdleViewImageName ends in .../mapsIcons/05_View.png.
            /// </summary>
            public const string MapIconServerPath = "/app/_main/components/configuration/network/maps/utils/mapsIcons/";
    }
}
