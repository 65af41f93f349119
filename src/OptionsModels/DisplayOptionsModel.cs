/*
 * Display settings added on top of AdvancedSettingsStatusModel: serial link values, screen and
 * touch presence, the touch device kind and the resolution text. Screen rotation and touch
 * rotation are kept apart, next to a separately saved rotation side.
 */
using LuggageBox.BasicStructure.Enums;

namespace LuggageBox.BasicStructure.OptionsModels
{
    public class DisplayOptionsModel : AdvancedSettingsStatusModel
    {
        public string Port { get; set; }

        public int BaudRate { get; set; }

        public int Version { get; set; }

        public bool IsScreenExist { get; set; }

        public bool IsTouchDeviceExist { get; set; }

        public TouchDeviceTypeEnum TouchDeviceType { get; set; }

        public string ScreenResolution { get; set; }

        public RotationSideEnum CurrentScreenRotationSide { get; set; }

        public RotationSideEnum CurrentTouchRotationSide { get; set; }

        public RotationSideEnum SavedRotationSide { get; set; }
    }
}
