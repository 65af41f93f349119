using System.Text.Json;
using System.Text.Json.Serialization;

namespace LuggageBox.BasicStructure.OptionsModels;

/// <summary>
/// Settings for the barcode scanner's serial link and where to report scans.
/// </summary>
public class BarcodeScannerOptionsModel : AdvancedSettingsStatusModel
{
    /// <summary>
    /// Port that the barcode scanner is connected to.
    /// </summary>
    public string? Port { get; set; }

    /// <summary>
    /// Port speed.
    /// </summary>
    public int BaudRate { get; set; }


    /// <summary>
    /// Used to store the url that will be called when the barcode is scanned.
    /// </summary>
    public List<string>? CallbackUrl { get; set; }
}
