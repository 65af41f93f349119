using System.Text.Json;
using System.Text.Json.Serialization;

namespace LuggageBox.BasicStructure.OptionsModels;

/// <summary>
/// Settings for external devices; adds a single port to the shared Enabled flag.
/// </summary>
public class ExternalDevicesOptionsModel : AdvancedSettingsStatusModel
{
    /// <summary>
    /// Port that the external devices are connected to.
    /// </summary>
    public string? Port { get; set; }
}
