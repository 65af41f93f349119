/*
 * Door options carry only the inherited enabled flag.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace LuggageBox.BasicStructure.OptionsModels;

public class DoorOptionsModel : AdvancedSettingsStatusModel
{
}
