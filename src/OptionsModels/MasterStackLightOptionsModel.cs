using System.Text.Json;
using System.Text.Json.Serialization;

namespace LuggageBox.BasicStructure.OptionsModels;

/// <summary>
/// Master stack light settings; a null relay means no relay number has been set.
/// </summary>
public class MasterStackLightOptionsModel : AdvancedSettingsStatusModel
{
    /// <summary>
    /// Relay number of Master Stack Light.
    /// </summary>
    public int? Relay { get; set; }
}
