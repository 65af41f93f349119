/*
 * Exposes issue reports to the rest of the program by passing each call to the single data
 * controller it holds. Any exception the controller throws is logged here and turned into a plain
 * result: false for Create and SetSyncForAll, and null for GetAllNotSync. Because every call goes
 * through the same controller field, SetSyncForAll marks the reports returned by the latest
 * GetAllNotSync made through this service.
 */
using LuggageBox.BasicStructure.DataAccess.Controller;
using LuggageBox.BasicStructure.Entities;
using LuggageBox.BasicStructure.Helpers;
using LuggageBox.BasicStructure.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;

using static LuggageBox.BasicStructure.Helpers.LoggerHelper;

namespace LuggageBox.BasicStructure.Services
{
    public class IssueReportsService : IIssueReportsService
    {
        private readonly IssueReportsDataController _issueReportsDataController;

        private static Serilog.ILogger Logger => Serilog.Log.Logger.ForContext<IssueReportsService>();

        ///<inheritdoc/>
        public IssueReportsService(IssueReportsDataController issueReportsDataController)
        {
            _issueReportsDataController = issueReportsDataController;
        }

        ///<inheritdoc/>
        public async Task<bool> Create(IssueReportModel issueReport)
        {
            try
            {
                // A null report is rejected with false before the data layer is reached, and
                // nothing is logged.
                if (issueReport == null)
                    return false;

                // Awaiting here means that failures raised inside the controller's task are also
                // caught below.
                return await _issueReportsDataController.Create(issueReport);
            }
            catch (System.Exception e)
            {
                Logger
                    .Here()
                    .Error(e, e.Message);

                return false;
            }
        }

        ///<inheritdoc/>
        public async Task<IEnumerable<IssueReportModel>> GetAllNotSync()
        {
            try
            {
                return await _issueReportsDataController.GetAllNotSync();
            }
            catch (System.Exception e)
            {
                Logger
                    .Here()
                    .Error(e, e.Message);

                // Callers get null rather than an empty sequence on failure, so they must check
                // for null before enumerating.
                return null;
            }
        }

        ///<inheritdoc/>
        public async Task<bool> SetSyncForAll()
        {
            try
            {
                return await _issueReportsDataController.SetSyncForAll();
            }
            catch (System.Exception e)
            {
                Logger
                    .Here()
                    .Error(e, e.Message);

                return false;
            }
        }
    }
}
