/*
 * Presence options: the inherited enabled flag plus a list of callback URLs.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace LuggageBox.BasicStructure.OptionsModels;

public class PresenceOptionsModel : AdvancedSettingsStatusModel
{
    public List<string>? CallbackUrl { get; set; }
}
