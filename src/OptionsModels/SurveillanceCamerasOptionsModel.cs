/*
 * Adds a list of camera connection settings and a list of callback URLs.
 */
using LuggageBox.BasicStructure.Entities;

using System.Collections.Generic;

namespace LuggageBox.BasicStructure.OptionsModels
{
    public class SurveillanceCamerasOptionsModel : AdvancedSettingsStatusModel
    {
        public List<CameraConfig> CamerasConfig { get; set; }

        public List<string> CallbackUrl { get; set; }
    }
}
