using System.Text.Json;
using System.Text.Json.Serialization;

namespace LuggageBox.BasicStructure.OptionsModels;

/// <summary>
/// Screen advertisement settings; both orientation and advertisement are free strings, so nothing
/// here checks their values.
/// </summary>
public class ScreenAdvertisementOptionalModel : AdvancedSettingsStatusModel
{
    /// <summary>
    /// Value that represents the time interval to refresh a json file content.
    /// Value that represents the change time in state 3.
    /// </summary>
    public int TimeInterval { get; set; }

    /// <summary>
    /// Value that represents the orientation of the page:
    /// h= horizontal, v = vertical.
    /// </summary>
    public string? VideoOrientation { get; set; }

    /// <summary>
    /// Value that represents if the application shows an image or not.
    /// </summary>
    public string? Advertisement { get; set; }
}
