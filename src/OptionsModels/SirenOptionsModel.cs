using System.Text.Json;
using System.Text.Json.Serialization;

namespace LuggageBox.BasicStructure.OptionsModels;

/// <summary>
/// Siren settings; a null relay means no relay number has been set.
/// </summary>
public class SirenOptionsModel : AdvancedSettingsStatusModel
{
    /// <summary>
    /// Relay number of Siren.
    /// </summary>
    public int? Relay { get; set; }
}
