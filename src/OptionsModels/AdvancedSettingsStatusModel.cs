using System.Text.Json;
using System.Text.Json.Serialization;

namespace LuggageBox.BasicStructure.OptionsModels;

/// <summary>
/// Base for every device settings model, so each one carries the same on/off switch alongside its
/// own fields.
/// </summary>
public class AdvancedSettingsStatusModel
{
    /// <summary>
    /// Value that indicates if the option is active (true) or not (false).
    /// </summary>
    public bool Enabled { get; set; }
}
