/*
 * Adds a printer port setting to AdvancedSettingsStatusModel.
 */
namespace LuggageBox.BasicStructure.OptionsModels
{
    public class PrinterOptionsModel : AdvancedSettingsStatusModel
    {
        public string Port { get; set; }
    }
}
