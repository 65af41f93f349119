using System.Text.Json;
using System.Text.Json.Serialization;

namespace LuggageBox.BasicStructure.OptionsModels;

/// <summary>
/// Targets and allowed deviations for fan and heat element control; every value is nullable, so an
/// unset target stays distinguishable from zero.
/// </summary>
public class ClimateControlOptionsModel : AdvancedSettingsStatusModel
{
    /// <summary>
    /// Value that indicates the temperature to be kept by the fan.
    /// </summary>
    public float? TemperatureFan { get; set; }

    /// <summary>
    /// Value that indicates the maximum variation that the fan needs to keep the temperature at.
    /// </summary>
    public float? TemperatureFanDeviation { get; set; }

    /// <summary>
    /// Value that indicates the humidity to be kept by the fan.
    /// </summary>
    public float? HumidityFan { get; set; }

    /// <summary>
    /// Value that indicates the maximum variation that the fan needs to keep the humidity at.
    /// </summary>
    public float? HumidityFanDeviation { get; set; }

    /// <summary>
    /// Value that indicates the temperature to be kept by the heat element.
    /// </summary>
    public float? TemperatureHeatElem { get; set; }

    /// <summary>
    /// Value that indicates the maximum variation that the heat element needs to keep the temperature at.
    /// </summary>
    public float? TemperatureHeatElemDeviation { get; set; }
}
