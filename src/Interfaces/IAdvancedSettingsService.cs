/*
 * Manages AdvancedSettings records, addressed either by Guid id or by TypeAdvancedSetting. Options
 * are passed either as raw strings or as typed models, and the enabled flag can change on its own
 * or together with options. GetSettingsOptions returns the options gathered into a
 * CommonOptionsModel.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LuggageBox.BasicStructure.Entities;
using LuggageBox.BasicStructure.Entities.Enums;
using LuggageBox.BasicStructure.OptionsModels;

namespace LuggageBox.BasicStructure.Interfaces
{
    public interface IAdvancedSettingsService
    {
        Task<bool> Create(AdvancedSettings model);
        Task<AdvancedSettings> GetById(Guid id);
        Task<AdvancedSettings> GetByType(TypeAdvancedSetting type);
        Task<IEnumerable<AdvancedSettings>> GetAll();
        Task<CommonOptionsModel> GetSettingsOptions();
        Task<string> GetOptionsByType(TypeAdvancedSetting type);
        Task<bool> Update(AdvancedSettings model);
        Task<bool> UpdateEnabledStatus(Guid id, bool enabled);
        /// <summary>
        /// This overload and the one above let the same enabled change target a record either by
        /// its id or by its setting type.
        /// </summary>
        Task<bool> UpdateEnabledStatus(TypeAdvancedSetting type, bool enabled);
        Task<bool> UpdateOptions(TypeAdvancedSetting type, string options);
        Task<bool> UpdateOptions(TypeAdvancedSetting type, ClimateControlOptionsModel options);
        Task<bool> UpdateOptionsAndEnabledStatus(TypeAdvancedSetting type, TempHumOptionsModel options);
        Task<bool> UpdateOptionsAndEnabledStatus(TypeAdvancedSetting type, bool enabled, string options);
        Task<bool> Delete(Guid id);
        Task<bool> RemoveAll(Guid id);
    }
}
