/*
 * TempHum options: the inherited enabled flag and an optional GPIO pin number.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace LuggageBox.BasicStructure.OptionsModels;

public class TempHumOptionsModel : AdvancedSettingsStatusModel
{
    /// <summary>
    /// Gpio pin number.
    /// </summary>
    public int? GpioPin { get; set; }
}
