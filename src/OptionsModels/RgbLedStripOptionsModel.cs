/*
 * LED strip settings on top of AdvancedSettingsStatusModel: a link port and baud rate, colour mode
 * numbers, brightness and colour. Optional power-on and power-off times are null when not set.
 */
using LuggageBox.BasicStructure.Entities;

using System;
using System.Drawing;

namespace LuggageBox.BasicStructure.OptionsModels
{
    public class RgbLedStripOptionsModel : AdvancedSettingsStatusModel
    {
        public string Port { get; set; }

        public int BaudRate { get; set; }

        public int TypeColorModel { get; set; }

        public int TypeSupportedColors { get; set; }

        public TimeSpan? PowerOnTime { get; set; }

        public TimeSpan? PowerOffTime { get; set; }

        public uint Brightness { get; set; }

        public RgbColorModel Color { get; set; }
    }
}
