/*
 * Logs actions performed on boxes, each entry tied to a box, a user and a sync flag. Queries
 * return entries for one box, or those not yet synced for one or several actions, and MarkedAsSync
 * flags a batch as synced.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LuggageBox.BasicStructure.Entities;
using LuggageBox.BasicStructure.Enums;

namespace LuggageBox.BasicStructure.Interfaces
{
    public interface IBoxInfoDetailsService
    {
        Task<IEnumerable<BoxInfoDetails>> GetAll();
        Task<IEnumerable<BoxInfoDetails>> GetByBoxId(Guid boxId);
        Task<bool> SetBoxInfo(Guid boxId, Guid userId, BoxInfoActions action, string description, bool isSync);
        Task<bool> SetBoxInfo(BoxInfoDetails boxInfoDetails);
        Task<bool> MarkedAsSync(IEnumerable<BoxInfoDetails> boxInfoDetails);
        Task<IEnumerable<BoxInfoDetails>> GetByActionNotSync(BoxInfoActions boxInfoActions);
        Task<IEnumerable<BoxInfoDetails>> GetByListActionsNotSync(List<BoxInfoActions> listBoxInfoActions);
    }
}
