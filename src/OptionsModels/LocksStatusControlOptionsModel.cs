using System.Text.Json;
using System.Text.Json.Serialization;

namespace LuggageBox.BasicStructure.OptionsModels;

/// <summary>
/// Lock status settings; Enabled and EnabledLedAutoSequence are separate flags and can be set
/// independently.
/// </summary>
public class LocksStatusControlOptionsModel : AdvancedSettingsStatusModel
{
    /// <summary>
    /// Describes if the led will turn on automatically when the luggage box is unlocked.
    /// </summary>
    public bool EnabledLedAutoSequence { get; set; }

    /// <summary>
    /// A list, so several URLs can be registered; null means none.
    /// </summary>
    public List<string>? CallbackUrl { get; set; }
}
