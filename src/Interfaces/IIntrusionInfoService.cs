/*
 * Stores intrusion records with a canceled status and a server-notified flag;
 * GetAllNotNotifiedServer pairs with UpdateNotifiedServer to find unreported records and flag
 * them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LuggageBox.BasicStructure.Entities;

namespace LuggageBox.BasicStructure.Interfaces
{
    public interface IIntrusionInfoService
    {
        Task<bool> Create(IntrusionInfo model);
        Task<IntrusionInfo> GetById(Guid id);
        Task<IEnumerable<IntrusionInfo>> GetAll();
        Task<IEnumerable<IntrusionInfo>> GetAllNotNotifiedServer();
        Task<bool> Update(IntrusionInfo model);
        Task<bool> UpdateStatus(Guid id, bool canceled);
        Task<bool> UpdateNotifiedServer(Guid id, bool notified);
        Task<bool> Delete(Guid id);
    }
}
