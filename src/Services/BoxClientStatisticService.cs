/*
 * Thin service over BoxClientStatisticDataController for per-box usage statistics: one write path
 * and two reads, with Guid.Empty rejected before the controller is called in the first two.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LuggageBox.BasicStructure.DataAccess.Controller;
using LuggageBox.BasicStructure.Entities;
using LuggageBox.BasicStructure.Helpers;
using LuggageBox.BasicStructure.Interfaces;
using Serilog;

namespace LuggageBox.BasicStructure.Services
{
    public class BoxClientStatisticService : IBoxClientStatisticService
    {
        private readonly BoxClientStatisticDataController _boxClientStatisticDataController;
        private static ILogger Logger => Log.Logger.ForContext<BoxClientStatisticService>();
        
        public BoxClientStatisticService(BoxClientStatisticDataController boxClientStatisticDataController)
        {
            _boxClientStatisticDataController = boxClientStatisticDataController;
        }
        
        public async Task<bool> SetBoxStatistic(Guid boxId, int totalMinutes = 0)
        {
            if (boxId == Guid.Empty) return false;

            // ChangeQuantity is called synchronously and returns nothing checked here, so true
            // means only that the id was non-empty and the call did not throw; totalMinutes
            // defaults to 0 when omitted.
            _boxClientStatisticDataController.ChangeQuantity(boxId, totalMinutes);
            
            return true;
        }

        public async Task<BoxClientStatistic> GetStatisticsByBoxId(Guid boxId)
        {
            if (boxId == Guid.Empty) return null;

            return await _boxClientStatisticDataController.GetByBoxId(boxId);
        }

        public async Task<IEnumerable<BoxClientStatistic>> GetStatisticsAll()
        {
            return await _boxClientStatisticDataController.GetAll();
        }
    }
}
