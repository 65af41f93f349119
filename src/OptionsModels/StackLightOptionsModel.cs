using System.Text.Json;
using System.Text.Json.Serialization;

namespace LuggageBox.BasicStructure.OptionsModels;

/// <summary>
/// Stack light settings; SlaveId is nullable but both LED counts are plain ints, so they read as 0
/// when never set.
/// </summary>
public class StackLightOptionsModel : AdvancedSettingsStatusModel
{
    /// <summary>
    /// Slave id of StackLight.
    /// </summary>
    public int? SlaveId { get; set; }

    /// <summary>
    /// Maximum LED count on the left side of stack.
    /// </summary>
    public int MaxLeftLedCount { get; set; }

    /// <summary>
    /// Maximum LED count on the right side of stack.
    /// </summary>
    public int MaxRightLedCount { get; set; }

    /// <summary>
    /// Port that the stack light is connected to.
    /// </summary>
    public string? Port { get; set; }
}
