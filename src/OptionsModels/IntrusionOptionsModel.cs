/*
 * Intrusion options: the inherited enabled flag and a list of callback URLs.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace LuggageBox.BasicStructure.OptionsModels;

public class IntrusionOptionsModel : AdvancedSettingsStatusModel
{
    public List<string>? CallbackUrl { get; set; }
}
