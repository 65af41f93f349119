/*
 * Identifies each kind of advanced setting; IAdvancedSettingsService looks records up by this
 * value. Members take implicit numbers from zero in declared order.
 */
namespace LuggageBox.BasicStructure.Entities.Enums
{
    public enum TypeAdvancedSetting
    {
        TemperatureHumidity,
        Fan,
        HeatingElement,
        Speaker,
        Siren,
        StackLight,
        ClimateControl,
        AirQualitiesSensor,
        ExternalDevicesCommunicator,
        PowerMeterSensor,
        PresenceSensor,
        DoorSensor,
        BarcodeScanner,
        Intrusion,
        LocksStatusControl,
        MasterStackLight,
        MainLight,
        ScreenAdvertisement
    }
}
