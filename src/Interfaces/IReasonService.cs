/*
 * Stores Reason records: create or upsert them, read all, by ReasonType or by id, and delete one
 * or all of them.
 */
using LuggageBox.BasicStructure.Entities;
using LuggageBox.BasicStructure.Enums;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LuggageBox.BasicStructure.Interfaces
{
    public interface IReasonService
    {
        Task<bool> CreateReason(Reason reason);
        Task<bool> InsertOrUpdate(Reason reason);
        Task<IEnumerable<Reason>> GetAll();
        Task<IEnumerable<Reason>> GetAllByType(ReasonType reasonType);
        Task<Reason> GetById(Guid reasonId);
        Task<bool> DeleteReason(Guid reasonId);
        Task<bool> DeleteAllReasons();
    }
}
