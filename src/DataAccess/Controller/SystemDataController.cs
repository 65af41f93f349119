/*
 * Runs database maintenance through the shared repository. Its single operation is VACUUM, and the
 * catch logs only exceptions raised before the repository's task is returned.
 */
using LuggageBox.BasicStructure.Helpers;
using Serilog;
using System;
using System.Threading.Tasks;

namespace LuggageBox.BasicStructure.DataAccess.Controller
{
    public class SystemDataController
    {
        private readonly ISqLiteRepository _sqLiteRepository;

        private static ILogger Logger => Log.Logger.ForContext<SystemDataController>();

        public SystemDataController(ISqLiteRepository sqLiteRepository)
        {
            _sqLiteRepository = sqLiteRepository;
        }

        /// <summary>
        /// Compress the database
        /// </summary>
        public Task<bool> VacuumAsync()
        {
            try
            {
                // SQLite rebuilds the whole database file to reclaim free pages, and it refuses
                // VACUUM inside an open transaction.
                return _sqLiteRepository.ExecuteNonQueryBoolAsync(@"
                    VACUUM; 
                    ");
            }
            catch (Exception e)
            {
                Logger.Here().Error(e, e.Message);
                throw;
            }
        }
    }
}
