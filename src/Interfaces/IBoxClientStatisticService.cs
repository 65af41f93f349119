/*
 * Records and reads per-box client statistics; SetBoxStatistic takes a box id and an optional
 * minute count that defaults to zero.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LuggageBox.BasicStructure.Entities;

namespace LuggageBox.BasicStructure.Interfaces
{
    public interface IBoxClientStatisticService
    {
        Task<bool> SetBoxStatistic(Guid boxId, int totalMinutes = 0);
        Task<BoxClientStatistic> GetStatisticsByBoxId(Guid boxId);
        Task<IEnumerable<BoxClientStatistic>> GetStatisticsAll();
    }
}
