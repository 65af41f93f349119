using System.Text.Json;
using System.Text.Json.Serialization;

namespace LuggageBox.BasicStructure.OptionsModels;

/// <summary>
/// Settings for the air quality sensor; adds only the port on top of the shared Enabled flag.
/// </summary>
public class AirQualitiesSensorOptionsModel : AdvancedSettingsStatusModel
{
    /// <summary>
    /// Port that the air sensor is connected to.
    /// </summary>
    public string? Port { get; set; }
}
