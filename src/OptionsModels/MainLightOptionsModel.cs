using System.Text.Json;
using System.Text.Json.Serialization;

namespace LuggageBox.BasicStructure.OptionsModels;

/// <summary>
/// Main light settings; a null relay means no relay number has been set.
/// </summary>
public class MainLightOptionsModel : AdvancedSettingsStatusModel
{
        /// <summary>
        /// Relay number of Main Light.
        /// </summary>
        public int? Relay { get; set; }
}
