/*
 * Declares the asynchronous visit operations callers use: add a record, list all or one page's
 * records, and delete one or every record.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LuggageBox.BasicStructure.Entities;
using LuggageBox.BasicStructure.Enums;

namespace LuggageBox.BasicStructure.Interfaces
{
    public interface IVisitService
    {
        Task<bool> Create(VisitModel model);
        
        Task<IEnumerable<VisitModel>> GetAll();
        
        Task<IEnumerable<VisitModel>> GetAllByPage(VisitPageEnum page);
        
        Task<bool> DeleteById(int recordId);
        
        Task<bool> DeleteAll();
    }
}
