/*
 * Reads hardware controller records by id or all at once, flags a controller as working or not,
 * and refreshes the stored controller data.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LuggageBox.BasicStructure.Entities;

namespace LuggageBox.BasicStructure.Interfaces
{
    public interface IControllersService
    {
        Task<IEnumerable<Controller>> GetAll();
        Task<Controller> GetById(Guid controllerId);
        Task<bool> ChangeControllerWorkingStatus(Guid controllerId, bool isWorking);
        Task<bool> UpdateControllersData();
    }
}
