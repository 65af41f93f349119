using LuggageBox.BasicStructure.Entities;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace LuggageBox.BasicStructure.Interfaces
{
    /// <summary>
    /// Сервис по созданию проблемных обращений
    /// </summary>
    public interface IIssueReportsService
    {
        /// <summary>
        /// Создать проблемное обращение
        /// </summary>
        /// <param name="issueReport"></param>
        /// <returns></returns>
        Task<bool> Create(IssueReportModel issueReport);
        /// <summary>
        /// Получить все проблемные обращения, которые не были синхронизированы с сервером
        /// </summary>
        /// <returns></returns>
        Task<IEnumerable<IssueReportModel>> GetAllNotSync();
        /// <summary>
        /// Проставить признак синхронизации для всех проблемных обращений, полученных последним GetAllNotSync
        /// </summary>
        /// <returns></returns>
        Task<bool> SetSyncForAll();
    }
}
