/*
 * Exposes stored advanced device settings by forwarding reads and writes to
 * AdvancedSettingsDataController. Each stored row has a TypeAdvancedSetting, an Enabled flag and
 * an Options JSON string. GetSettingsOptions is the one method with its own logic: it loads every
 * row and parses each Options string into the typed model for that row's type, collecting the
 * results in a single CommonOptionsModel. The write methods either take Options as raw JSON or
 * serialize a typed model first, so what they store must match the model GetSettingsOptions later
 * parses for that type. Every method except Create logs any exception and rethrows it unchanged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LuggageBox.BasicStructure.DataAccess.Controller;
using LuggageBox.BasicStructure.Entities;
using LuggageBox.BasicStructure.Entities.Enums;
using LuggageBox.BasicStructure.Helpers;
using LuggageBox.BasicStructure.Interfaces;
using LuggageBox.BasicStructure.OptionsModels;
using Newtonsoft.Json;
using Serilog;

namespace LuggageBox.BasicStructure.Services
{
    public class AdvancedSettingsService : IAdvancedSettingsService
    {
        /// <summary>
        /// The only data dependency; every method's reads and writes go through it. The controller
        /// is registered as a singleton in Startup.AddDataAccess, so every instance of this service
        /// shares the same controller.
        /// </summary>
        private readonly AdvancedSettingsDataController _advancedSettingsDataController;
        /// <summary>
        /// Expression-bodied, so ForContext runs on each use against the current Log.Logger. A
        /// global logger configured after this class loads is still picked up, and events are
        /// tagged with this class as their source context.
        /// </summary>
        private static ILogger Logger => Log.Logger.ForContext<AdvancedSettingsService>();
        
        public AdvancedSettingsService(AdvancedSettingsDataController advancedSettingsDataController)
        {
            _advancedSettingsDataController = advancedSettingsDataController;
        }

        public async Task<bool> Create(AdvancedSettings model)
        {
            // A null model returns false without touching storage. There is no try/catch here, so
            // controller exceptions reach the caller without being logged by this method.
            if (model == null) return false;

            return await _advancedSettingsDataController.CreateAsync(model);
        }

        public async Task<AdvancedSettings> GetById(Guid id)
        {
            try
            {
                // Guid.Empty is treated as no id and yields null without a query.
                if (id == Guid.Empty) return null;
                return await _advancedSettingsDataController.GetByIdAsync(id);
            }
            catch (Exception ex)
            {
                // Logs the exception with its own message, then the bare throw rethrows the same
                // exception with its stack trace intact, so callers must still handle the failure;
                // every catch below follows this pattern.
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }

        public async Task<AdvancedSettings> GetByType(TypeAdvancedSetting type)
        {
            try
            {
                return await _advancedSettingsDataController.GetByTypeAsync(type);
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }

        public async Task<string> GetOptionsByType(TypeAdvancedSetting type)
        {
            try
            {
                // Returns the stored Options JSON for the type unparsed; GetSettingsOptions is the
                // path that turns it into typed models.
                return await _advancedSettingsDataController.GetOptionsByTypeAsync(type);
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }

        public async Task<IEnumerable<AdvancedSettings>> GetAll()
        {
            try
            {
                return await _advancedSettingsDataController.GetAllAsync();
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Builds one CommonOptionsModel from all stored rows. For each row, the Options JSON is
        /// parsed into the model class for its Type, and a fresh model is filled with the row's
        /// Enabled column plus the parsed fields, so any Enabled value inside the JSON is ignored.
        /// Rows whose Type has no case are skipped. If two rows share a Type, the later one in
        /// enumeration order overwrites the earlier. A type with no row leaves that property as
        /// CommonOptionsModel initializes it.
        /// </summary>
        public async Task<CommonOptionsModel> GetSettingsOptions()
        {
            try
            {
                var settingsList = await _advancedSettingsDataController.GetAllAsync();
                var newModel = new CommonOptionsModel();

                foreach (var settingItem in settingsList)
                {
                    switch (settingItem.Type)
                    {
                        case TypeAdvancedSetting.AirQualitiesSensor:
                            // JsonConvert throws on malformed JSON or a null Options string, and
                            // the JSON literal null deserializes to null, so the .Port read below
                            // then throws. In each case one bad row fails the whole call through
                            // the catch; the row is not skipped.
                            var airQualitiesSensorOptions = JsonConvert.DeserializeObject<AirQualitiesSensorOptionsModel>(settingItem.Options);
                            // Example: a row whose Enabled column is false and whose Options JSON
                            // contains "Enabled":true produces a model with Enabled false, because
                            // the flag comes from settingItem, not from the parsed JSON.
                            newModel.AirQualitiesSensorOptionsModel = new AirQualitiesSensorOptionsModel
                            {
                                Enabled = settingItem.Enabled, 
                                Port = airQualitiesSensorOptions.Port
                            };
                            break;
                        
                        case TypeAdvancedSetting.Fan:
                            var fanOptions = JsonConvert.DeserializeObject<FanOptionsModel>(settingItem.Options);
                            newModel.FanOptionsModel = new FanOptionsModel
                            {
                                Enabled = settingItem.Enabled,
                                Relay = fanOptions.Relay,
                                CallbackUrl = fanOptions.CallbackUrl
                            };
                            break;
                        
                        case TypeAdvancedSetting.Siren:
                            var sirenOptions = JsonConvert.DeserializeObject<SirenOptionsModel>(settingItem.Options);
                            newModel.SirenOptionsModel = new SirenOptionsModel
                            {
                                Enabled = settingItem.Enabled,
                                Relay = sirenOptions.Relay
                            };
                            break;
                        
                        case TypeAdvancedSetting.ClimateControl:
                            var climateControlOptions = JsonConvert.DeserializeObject<ClimateControlOptionsModel>(settingItem.Options);
                            // Each temperature and humidity threshold is copied together with its
                            // deviation exactly as stored; no range check happens here, so values
                            // written through UpdateOptions come back unchanged.
                            newModel.ClimateControlOptionsModel = new ClimateControlOptionsModel
                            {
                                Enabled = settingItem.Enabled,
                                HumidityFan = climateControlOptions.HumidityFan,
                                HumidityFanDeviation = climateControlOptions.HumidityFanDeviation,
                                TemperatureFan = climateControlOptions.TemperatureFan,
                                TemperatureFanDeviation = climateControlOptions.TemperatureFanDeviation,
                                TemperatureHeatElem = climateControlOptions.TemperatureHeatElem,
                                TemperatureHeatElemDeviation = climateControlOptions.TemperatureHeatElemDeviation
                            };
                            break;
                        
                        case TypeAdvancedSetting.Speaker:
                            var speakerOptions = JsonConvert.DeserializeObject<SpeakerOptionsModel>(settingItem.Options);
                            // Only Enabled is copied for this type, as for PowerMeterSensor and
                            // DoorSensor, yet the Options text is still parsed above, so malformed
                            // JSON in these rows still fails the whole call.
                            newModel.SpeakerOptionsModel = new SpeakerOptionsModel
                            {
                                Enabled = settingItem.Enabled
                            };
                            break;
                        
                        case TypeAdvancedSetting.HeatingElement:
                            var heatElemOptions = JsonConvert.DeserializeObject<HeatElemOptionsModel>(settingItem.Options);
                            newModel.HeatElemOptionsModel = new HeatElemOptionsModel
                            {
                                Enabled = settingItem.Enabled,
                                Relay = heatElemOptions.Relay,
                                CallbackUrl = heatElemOptions.CallbackUrl
                            };
                            break;
                        
                        case TypeAdvancedSetting.StackLight:
                            var stackLightOptions = JsonConvert.DeserializeObject<StackLightOptionsModel>(settingItem.Options);
                            // Port, slave id and the left and right LED limits are copied verbatim
                            // from the parsed JSON; nothing here checks them against each other.
                            newModel.StackLightOptionsModel = new StackLightOptionsModel
                            {
                                Enabled = settingItem.Enabled,
                                Port = stackLightOptions.Port,
                                SlaveId = stackLightOptions.SlaveId,
                                MaxLeftLedCount = stackLightOptions.MaxLeftLedCount,
                                MaxRightLedCount = stackLightOptions.MaxRightLedCount
                            };
                            break;
                        
                        case TypeAdvancedSetting.TemperatureHumidity:
                            var tempHumOptions = JsonConvert.DeserializeObject<TempHumOptionsModel>(settingItem.Options);
                            newModel.TempHumOptionsModel = new TempHumOptionsModel
                            {
                                Enabled = settingItem.Enabled,
                                GpioPin = tempHumOptions.GpioPin
                            };
                            break;
                        
                        case TypeAdvancedSetting.ExternalDevicesCommunicator:
                            var externalDevicesOptions = JsonConvert.DeserializeObject<ExternalDevicesOptionsModel>(settingItem.Options);
                            newModel.ExternalDevicesOptionsModel = new ExternalDevicesOptionsModel
                            {
                                Enabled = settingItem.Enabled,
                                Port = externalDevicesOptions.Port
                            };
                            break;
                        
                        case TypeAdvancedSetting.PowerMeterSensor:
                            var powerMeterOptions = JsonConvert.DeserializeObject<PowerMeterOptionsModel>(settingItem.Options);
                            newModel.PowerMeterOptionsModel = new PowerMeterOptionsModel
                            {
                                Enabled = settingItem.Enabled
                            };
                            break;
                        
                        case TypeAdvancedSetting.PresenceSensor:
                            var presenceOptions = JsonConvert.DeserializeObject<PresenceOptionsModel>(settingItem.Options);
                            newModel.PresenceOptionsModel = new PresenceOptionsModel
                            {
                                Enabled = settingItem.Enabled,
                                CallbackUrl = presenceOptions.CallbackUrl
                            };
                            break;
                        
                        case TypeAdvancedSetting.DoorSensor:
                            var doorOptions = JsonConvert.DeserializeObject<DoorOptionsModel>(settingItem.Options);
                            newModel.DoorOptionsModel = new DoorOptionsModel
                            {
                                Enabled = settingItem.Enabled
                            };
                            break;
                        
                        case TypeAdvancedSetting.BarcodeScanner:
                            var barcodeScannerOptions = JsonConvert.DeserializeObject<BarcodeScannerOptionsModel>(settingItem.Options);
                            newModel.BarcodeScannerOptionsModel = new BarcodeScannerOptionsModel
                            {
                                Enabled = settingItem.Enabled,
                                CallbackUrl = barcodeScannerOptions.CallbackUrl,
                                Port = barcodeScannerOptions.Port,
                                BaudRate = barcodeScannerOptions.BaudRate
                            };
                            break;
                        
                        case TypeAdvancedSetting.Intrusion:
                            var intrusionOptions = JsonConvert.DeserializeObject<IntrusionOptionsModel>(settingItem.Options);
                            newModel.IntrusionOptionsModel = new IntrusionOptionsModel
                            {
                                Enabled = settingItem.Enabled,
                                CallbackUrl = intrusionOptions.CallbackUrl
                            };
                            break;
                        
                        case TypeAdvancedSetting.LocksStatusControl:
                            var locksStatusControlOptions = JsonConvert.DeserializeObject<LocksStatusControlOptionsModel>(settingItem.Options);
                            newModel.LocksStatusControlOptionsModel = new LocksStatusControlOptionsModel
                            {
                                Enabled = settingItem.Enabled,
                                EnabledLedAutoSequence = locksStatusControlOptions.EnabledLedAutoSequence,
                                CallbackUrl = locksStatusControlOptions.CallbackUrl
                            };
                            break;

                        case TypeAdvancedSetting.MasterStackLight:
                            var masterStackLightOptions = JsonConvert.DeserializeObject<MasterStackLightOptionsModel>(settingItem.Options);
                            newModel.MasterStackLightOptionsModel = new MasterStackLightOptionsModel
                            {
                                Enabled = settingItem.Enabled,
                                Relay = masterStackLightOptions.Relay
                            };
                            break;
                        
                        case TypeAdvancedSetting.MainLight:
                            var mainLightOptions = JsonConvert.DeserializeObject<MainLightOptionsModel>(settingItem.Options);
                            newModel.MainLightOptionsModel = new MainLightOptionsModel
                            {
                                Enabled = settingItem.Enabled,
                                Relay = mainLightOptions.Relay
                            };
                            break;
                        
                        case TypeAdvancedSetting.ScreenAdvertisement:
                            var screenAdvertisementOptions = JsonConvert.DeserializeObject<ScreenAdvertisementOptionalModel>(settingItem.Options);
                            newModel.ScreenAdvertisementOptionalModel = new ScreenAdvertisementOptionalModel
                            {
                                Enabled = settingItem.Enabled,
                                Advertisement = screenAdvertisementOptions.Advertisement,
                                VideoOrientation = screenAdvertisementOptions.VideoOrientation,
                                TimeInterval = screenAdvertisementOptions.TimeInterval
                            };
                            break;
                    }
                }

                // Returned even when there are no rows or none matched a case.
                return newModel;
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }

        public async Task<bool> Update(AdvancedSettings model)
        {
            try
            {
                // Unlike Create, the model is not null-checked here, so a null model goes straight
                // to UpdateAsync.
                return await _advancedSettingsDataController.UpdateAsync(model);
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Two overloads select the row either by its id or by its type; both pass the new flag to
        /// the controller without reading the row first.
        /// </summary>
        public async Task<bool> UpdateEnabledStatus(Guid id, bool enabled)
        {
            try
            {
                return await _advancedSettingsDataController.UpdateEnabledStatusAsync(id, enabled);
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }

        public async Task<bool> UpdateEnabledStatus(TypeAdvancedSetting type, bool enabled)
        {
            try
            {
                return await _advancedSettingsDataController.UpdateEnabledStatusAsync(type, enabled);
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }

        public async Task<bool> UpdateOptions(TypeAdvancedSetting type, string options)
        {
            try
            {
                // The string is passed through unchanged. GetSettingsOptions later parses it with
                // the model for this type, so JSON that doesn't fit that model makes
                // GetSettingsOptions throw.
                return await _advancedSettingsDataController.UpdateOptionsAsync(type, options);
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Serializes the whole ClimateControlOptionsModel, including its Enabled property, into
        /// Options. This overload passes no enabled flag, and GetSettingsOptions takes Enabled from
        /// the row rather than the JSON, so the serialized Enabled has no effect there. A null
        /// options value serializes to the text null, which later makes GetSettingsOptions throw
        /// when it reads the fields.
        /// </summary>
        public async Task<bool> UpdateOptions(TypeAdvancedSetting type, ClimateControlOptionsModel options)
        {
            try
            {
                var serialized = JsonConvert.SerializeObject(options);
                return await _advancedSettingsDataController.UpdateOptionsAsync(type, serialized);
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }
        
        public async Task<bool> UpdateOptionsAndEnabledStatus(TypeAdvancedSetting type, TempHumOptionsModel options)
        {
            try
            {
                // The anonymous object keeps Enabled out of the JSON. Options with Enabled true
                // and GpioPin 4 store {"GpioPin":4} as Options and pass true as the separate
                // enabled argument. A null options argument throws here, and the catch logs and
                // rethrows it.
                var serialized = JsonConvert.SerializeObject(new
                {
                    GpioPin = options.GpioPin
                });
                return await _advancedSettingsDataController.UpdateOptionsAndEnabledStatusAsync(type, options.Enabled, serialized);
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }

        public async Task<bool> UpdateOptionsAndEnabledStatus(TypeAdvancedSetting type, bool enabled, string options)
        {
            try
            {
                // Sets the flag and the raw Options text in one controller call; the same parse
                // rule as UpdateOptions applies to the string.
                return await _advancedSettingsDataController.UpdateOptionsAndEnabledStatusAsync(type, enabled, options);
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }

        public async Task<bool> Delete(Guid id)
        {
            try
            {
                return await _advancedSettingsDataController.DeleteAsync(id);
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }

        public async Task<bool> RemoveAll(Guid id)
        {
            try
            {
                return await _advancedSettingsDataController.RemoveAll();
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }
    }
}
