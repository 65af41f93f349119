/*
 * Keeps issue reports in the IssueReports table through the injected repository and tracks which
 * of them still need syncing. Create inserts one row. GetAllNotSync reads the rows whose IsSync is
 * 0 and stores their ids in instance state. SetSyncForAll sets IsSync to 1 for just those stored
 * ids. Marking therefore depends on an earlier read on the same instance, and a second read
 * replaces the stored ids. Each method logs a failure and rethrows it.
 */
using Dapper;

using LuggageBox.BasicStructure.Entities;
using LuggageBox.BasicStructure.Helpers;

using System.Collections.Generic;
using System.Threading.Tasks;

using static LuggageBox.BasicStructure.Helpers.LoggerHelper;

namespace LuggageBox.BasicStructure.DataAccess.Controller
{
    public class IssueReportsDataController
    {
        private readonly ISqLiteRepository _sqLiteRepository;

        /// <summary>
        /// The property is evaluated on each use, and each call to ForContext returns a logger that
        /// tags events with this class as their source context.
        /// </summary>
        private static Serilog.ILogger Logger => Serilog.Log.Logger.ForContext<IssueReportsDataController>();

        // The ids that GetAllNotSync returned last; SetSyncForAll marks only these.
        private IEnumerable<string> _notSyncIds = new List<string>();

        ///<inheritdoc cref="IssueReportsDataController"/>
        public IssueReportsDataController(ISqLiteRepository sqLiteRepository)
        {
            _sqLiteRepository = sqLiteRepository;
        }

        /// <summary>
        /// Создать проблемное обращение
        /// </summary>
        /// <param name="issueReport"></param>
        public Task<bool> Create(IssueReportModel issueReport)
        {
            try
            {
                var sqlParams = new DynamicParameters();
                // Both Guids are stored as their default hyphenated string form. GetAllNotSync
                // builds its id list with the same ToString call, so the IN comparison in
                // SetSyncForAll matches the stored text exactly.
                sqlParams.Add(nameof(issueReport.Id), issueReport.Id.ToString());
                sqlParams.Add(nameof(issueReport.ParcelTerminalId), issueReport.ParcelTerminalId.ToString());
                // Dapper sends enum values as their underlying integers, so each row holds the
                // member's position in the enum; reordering or inserting enum members changes what
                // stored rows mean.
                sqlParams.Add(nameof(issueReport.Type), issueReport.Type);
                sqlParams.Add(nameof(issueReport.LogLevel), issueReport.LogLevel);
                sqlParams.Add(nameof(issueReport.Description), issueReport.Description);
                // Stored as a flag that the queries below compare with 0 and 1.
                sqlParams.Add(nameof(issueReport.IsSync), issueReport.IsSync);
                // The date is passed as is, so the provider stores it as culture-independent text.
                sqlParams.Add(nameof(issueReport.CreatedAt), issueReport.CreatedAt);

                const string sqlCommandText = @"
                        INSERT INTO [IssueReports] ([Id], [ParcelTerminalId], [Type], [LogLevel], [Description], [IsSync], [CreatedAt]) 
                        VALUES (@Id, @ParcelTerminalId, @Type, @LogLevel, @Description, @IsSync, @CreatedAt);
                    ";

                // The task is returned without being awaited, so the catch below only sees
                // exceptions thrown while building the parameters or starting the call; an
                // exception inside the task reaches the caller directly.
                return _sqLiteRepository.ExecuteNonQueryBoolAsync(sqlCommandText, sqlParams);
            }
            catch (System.Exception e)
            {
                Logger
                    .Here()
                    .Error(e, e.Message);

                // Rethrows after logging; IssueReportsService logs the same exception again and
                // turns it into false or null.
                throw;
            }
        }

        /// <summary>
        /// Получить все проблемные обращения, которые не были синхронизированы с сервером
        /// </summary>
        /// <returns></returns>
        public async Task<IEnumerable<IssueReportModel>> GetAllNotSync()
        {
            try
            {
                const string sqlCommandText = @"
                        SELECT
                            [Id],
                            [ParcelTerminalId],
                            [Type],
                            [LogLevel],
                            [Description],
                            [IsSync],
                            [CreatedAt]
                        FROM [IssueReports]
                        WHERE [IsSync] = 0
                    ";

                var issueReports = await _sqLiteRepository.GetManyAsync<IssueReportModel>(sqlCommandText, null);
                // ToList fixes the ids at the moment of reading, so later changes to the table do
                // not change which rows SetSyncForAll will mark.
                _notSyncIds = issueReports.Select(issueReport => issueReport.Id.ToString()).ToList();
                return issueReports;
            }
            catch (System.Exception e)
            {
                Logger
                    .Here()
                    .Error(e, e.Message);

                throw;
            }
        }
        /// <summary>
        /// Проставить признак синхронизации для всех проблемных обращений, полученных последним GetAllNotSync
        /// </summary>
        /// <returns></returns>
        public Task<bool> SetSyncForAll()
        {
            try
            {
                // Updates only the rows last read, so reports inserted between reading and this
                // update stay unsynced for the next read.
                const string sqlCommandText = @"
                        UPDATE [IssueReports] SET
                        [IsSync] = 1
                        WHERE [IsSync] = 0 AND [Id] IN @Ids
                    ";

                // Dapper expands IN @Ids into one parameter per stored id. Before any
                // GetAllNotSync call the list is empty, and then no row is updated.
                return _sqLiteRepository.ExecuteNonQueryBoolAsync(sqlCommandText, new { Ids = _notSyncIds });
            }
            catch (System.Exception e)
            {
                Logger
                    .Here()
                    .Error(e, e.Message);

                throw;
            }
        }
    }
}
