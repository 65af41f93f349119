using System.Text.Json;
using System.Text.Json.Serialization;

namespace LuggageBox.BasicStructure.OptionsModels;

/// <summary>
/// Settings for the fan relay and the URLs to call for it.
/// </summary>
public class FanOptionsModel : AdvancedSettingsStatusModel
{
    /// <summary>
    /// Relay number of Fan.
    /// </summary>
    public int? Relay { get; set; }

    /// <summary>
    /// A list, so several URLs can be registered; null means none.
    /// </summary>
    public List<string>? CallbackUrl { get; set; }
}
