/*
 * Records box actions as BoxInfoDetails rows and serves them back for synchronization. SetBoxInfo
 * writes entries with an IsSync flag, the NotSync queries fetch entries for the given actions, and
 * MarkedAsSync flags entries by id once they are handled. DeleteOldRecords prunes one box's
 * entries older than a number of days and then has SystemDataController vacuum the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LuggageBox.BasicStructure.DataAccess.Controller;
using LuggageBox.BasicStructure.Entities;
using LuggageBox.BasicStructure.Enums;
using LuggageBox.BasicStructure.Helpers;
using LuggageBox.BasicStructure.Interfaces;
using Serilog;

namespace LuggageBox.BasicStructure.Services
{
    public class BoxInfoDetailsService : IBoxInfoDetailsService
    {
        private readonly BoxInfoDetailsDataController _boxInfoDetailsDataController;
        private readonly SystemDataController _systemDataController;
        private static ILogger Logger => Log.Logger.ForContext<BoxInfoDetailsService>();
        
        public BoxInfoDetailsService(BoxInfoDetailsDataController boxInfoDetailsDataController, SystemDataController systemDataController)
        {
            _boxInfoDetailsDataController = boxInfoDetailsDataController;
            _systemDataController = systemDataController;
        }

        public async Task<IEnumerable<BoxInfoDetails>> GetAll()
        {
            return await _boxInfoDetailsDataController.GetAll();
        }

        public async Task<IEnumerable<BoxInfoDetails>> GetByBoxId(Guid boxId)
        {
            return await _boxInfoDetailsDataController.GetByBoxId(boxId);
        }

        public async Task<bool> SetBoxInfo(Guid boxId, Guid userId, BoxInfoActions action, string description, bool isSync)
        {
            // An empty box id returns false and writes nothing; userId is not checked, so an empty
            // user id is stored as given.
            if (boxId == Guid.Empty) return false;

            // The id is generated here, and the timestamp uses local time from DateTime.Now, the
            // same clock DeleteOldRecords uses for its cutoff.
            var boxInfoDetails = new BoxInfoDetails
            {
                Id = Guid.NewGuid(),
                BoxId = boxId,
                UserId = userId,
                Action = action,
                Description = description,
                IsSync = isSync,
                DateTime = DateTime.Now,
            };

            return await _boxInfoDetailsDataController.CreateAsync(boxInfoDetails);
        }

        public async Task<bool> SetBoxInfo(BoxInfoDetails boxInfoDetails)
        {
            // Stores the caller's entity exactly as given; this path adds no id, timestamp or box
            // id check.
            return await _boxInfoDetailsDataController.CreateAsync(boxInfoDetails);
        }

        public async Task<bool> MarkedAsSync(IEnumerable<BoxInfoDetails> boxInfoDetails)
        {
            // The result reflects only the last item's MarkedAsSync call. With three items where
            // the first fails and the last succeeds, it returns true. An empty sequence returns
            // false.
            var isMarked = false;

            foreach (var boxInfoDetail in boxInfoDetails)
            {
                isMarked = await _boxInfoDetailsDataController.MarkedAsSync(boxInfoDetail.Id);
            }

            return isMarked;
        }

        public Task<IEnumerable<BoxInfoDetails>> GetByActionNotSync(BoxInfoActions boxInfoActions)
        {
            // Wraps the single action in a list so both query methods share one controller call.
            return _boxInfoDetailsDataController.GetByActionNotSync(new List<BoxInfoActions> { boxInfoActions });
        }

        public Task<IEnumerable<BoxInfoDetails>> GetByListActionsNotSync(List<BoxInfoActions> listBoxInfoActions)
        {
            return _boxInfoDetailsDataController.GetByActionNotSync(listBoxInfoActions);
        }
        
        private async Task DeleteOldRecords(Guid boxId, int days = 5)
        {
            var res = await _boxInfoDetailsDataController.GetByBoxId(boxId);

            if (res == null || !res.Any()) return;
            // Entries strictly older than now minus days are removed. With days at 5 and a run at
            // noon, an entry from five days and one minute earlier is deleted, while one from
            // exactly five days earlier stays.
            var date = DateTime.Now.AddDays(-days);

            var deleteList = res.Where(r => r.DateTime < date).ToList();

            if (deleteList.Any())
            {
                foreach (var item in deleteList)
                {
                    await _boxInfoDetailsDataController.DeleteByIdAsync(item.Id);
                }

                // Runs once after all deletions and only when something was deleted, so the SQLite
                // database is not rewritten when nothing changed.
                await _systemDataController.VacuumAsync();
            }
        }
    }
}
