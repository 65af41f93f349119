/*
 * Declares box operations: create, update and delete boxes, set their status, enable or disable
 * single boxes, whole stacks or boxes by controller, and set open times or desired temperature.
 * Three callback properties let an implementation notify its callers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LuggageBox.BasicStructure.Entities;
using LuggageBox.BasicStructure.Entities.Enums;

namespace LuggageBox.BasicStructure.Interfaces
{
    public interface IBoxService
    {
        /// <summary>
        /// These are delegate properties rather than events, so assigning with = replaces every
        /// earlier handler; subscribers should combine handlers with += instead.
        /// </summary>
        Action<bool> OnStructureChanged { get; set; }
        Action<Guid, Guid, bool> OnLockOpen { get; set; }
        Action<Guid, string> OnBoxWorkingStatusChanged { get; set; }
        Task<bool> Create(Box box);
        Task<bool> Delete(Guid boxId);
        Task<bool> Update(Box box);
        Task<bool> UpdateStatus(BoxBase box, BoxStatus boxStatus);
        Task<bool> UpdateStatus(Guid boxId, BoxStatus boxStatus);
        Task<IEnumerable<BoxBaseExt>> GetAllEnabledAsync();
        Task<IEnumerable<BoxBase>> GetAll();
        Task<IEnumerable<BoxBase>> GetAllWithoutMaster();
        Task<int> GetAllOpen();
        Task<Box> GetById(Guid boxId);
        Task<Box> GetByNumber(int boxNumber);
        Task<bool> BoxOpen(Guid boxId);
        Task<bool> SetDisable(Guid boxId, bool isDisable = true);
        Task<bool> SetDesireTemperature(Guid boxId, float? desireTemperature);
        Task<bool> SetOpenTimeBox(Guid boxId, int? OpenTime);
        Task<bool> SetOpenTimeForAllBoxes(int? openTime);
        Task SetBoxesEnabledByControllerId(Guid controllerId);
        Task SetEnabledAllBoxes();
        Task<bool> SetDisabledBoxesInStack(Guid stackId, bool isDisable = true);
    }
}
