using System.Text.Json;
using System.Text.Json.Serialization;

namespace LuggageBox.BasicStructure.OptionsModels;

/// <summary>
/// Groups every device settings model in one object; each member is nullable, so a device with no
/// settings is simply left null.
/// </summary>
public class CommonOptionsModel
{
    /// <summary>
    /// Model for advanced settings of TempHum.
    /// </summary>
    public TempHumOptionsModel? TempHumOptionsModel { get; set; }

    /// <summary>
    /// Model for advanced settings of ClimateControl.
    /// </summary>
    public ClimateControlOptionsModel? ClimateControlOptionsModel { get; set; }

    /// <summary>
    /// Model for advanced settings of Fan.
    /// </summary>
    public FanOptionsModel? FanOptionsModel { get; set; }

    /// <summary>
    /// Model for advanced settings of Speaker.
    /// </summary>
    public SpeakerOptionsModel? SpeakerOptionsModel { get; set; }

    /// <summary>
    /// Model for advanced settings of HeatElem.
    /// </summary>
    public HeatElemOptionsModel? HeatElemOptionsModel { get; set; }

    /// <summary>
    /// Model for advanced settings of Siren.
    /// </summary>
    public SirenOptionsModel? SirenOptionsModel { get; set; }

    /// <summary>
    /// Model for advanced settings of StackLight.
    /// </summary>
    public StackLightOptionsModel? StackLightOptionsModel { get; set; }

    /// <summary>
    /// Model for advanced settings of AirQualitiesSensor.
    /// </summary>
    public AirQualitiesSensorOptionsModel? AirQualitiesSensorOptionsModel { get; set; }

    /// <summary>
    /// Model for advanced settings of ExternalDevices.
    /// </summary>
    public ExternalDevicesOptionsModel? ExternalDevicesOptionsModel { get; set; }

    /// <summary>
    /// Model for advanced settings of PowerMeter.
    /// </summary>
    public PowerMeterOptionsModel? PowerMeterOptionsModel { get; set; }

    /// <summary>
    /// Model for advanced settings of Presence.
    /// </summary>
    public PresenceOptionsModel? PresenceOptionsModel { get; set; }

    /// <summary>
    /// Model for advanced settings of Door.
    /// </summary>
    public DoorOptionsModel? DoorOptionsModel { get; set; }

    /// <summary>
    /// Model for advanced settings of BarcodeScanner.
    /// </summary>
    public BarcodeScannerOptionsModel? BarcodeScannerOptionsModel { get; set; }

    /// <summary>
    /// Model for advanced settings of Intrusion.
    /// </summary>
    public IntrusionOptionsModel? IntrusionOptionsModel { get; set; }

    /// <summary>
    /// Model for advanced settings of LocksStatusControlOptionsModel
    /// </summary>
    public LocksStatusControlOptionsModel? LocksStatusControlOptionsModel { get; set; }

    /// <summary>
    /// Model for advanced settings of MasterStackLight
    /// </summary>
    public MasterStackLightOptionsModel? MasterStackLightOptionsModel { get; set; }

    /// <summary>
    /// Model for advanced settings of MainLight
    /// </summary>
    public MainLightOptionsModel? MainLightOptionsModel { get; set; }

    /// <summary>
    /// Model for advanced settings of ScreenAdvertisement
    /// </summary>
    public ScreenAdvertisementOptionalModel? ScreenAdvertisementOptionalModel { get; set; }
}
