/*
 * Keeps per-box, per-day usage counters in the BoxClientStatistic table and reads them back with
 * box and stack numbers joined in. ChangeQuantity is the only writer: it looks up today's row for
 * a box, then either inserts a fresh row or increments the existing counts, reusing one
 * DynamicParameters bag for both the lookup and the write. The two readers LEFT JOIN Boxes and
 * Stacks so each result carries BoxNumber and StackNumber next to the stored counts. Caught errors
 * are logged and rethrown.
 */
using Dapper;
using LuggageBox.BasicStructure.Entities;
using LuggageBox.BasicStructure.Helpers;

namespace LuggageBox.BasicStructure.DataAccess.Controller
{
    public class BoxClientStatisticDataController
    {
        private readonly ISqLiteRepository _sqLiteRepository;

        static Serilog.ILogger Logger => Serilog.Log.Logger.ForContext<BoxClientStatisticDataController>();


        public BoxClientStatisticDataController(ISqLiteRepository sqLiteRepository)
        {
            _sqLiteRepository = sqLiteRepository;
        }

        /// <summary>
        /// Records one use of a box today and adds totalMinutes to the day's total. Example: with
        /// no row yet today and totalMinutes 15, it inserts QuantityOfUse 1 and TotalTime 15; a
        /// later call with 10 finds that row and writes QuantityOfUse 2 and TotalTime 25.
        /// </summary>
        public async Task<bool> ChangeQuantity(Guid boxId, int totalMinutes = 0)
        {
            try
            {
                var parameters = new DynamicParameters();
                parameters.Add("@BoxId", boxId.ToString());
                // The day key is the local date rendered by ToString, so its text follows the
                // current culture; the read and the write here must use the same text to hit the
                // same row.
                parameters.Add("@Date", DateTime.Now.Date.ToString());

                // In this WHERE clause COLLATE NOCASE binds only to the Date comparison; BoxId is
                // compared as written.
                var statistic = await _sqLiteRepository.GetOneAsync<BoxClientStatistic>(@"
                        SELECT * FROM BoxClientStatistic WHERE BoxId = @BoxId AND Date = @Date COLLATE NOCASE
                    ", parameters);

                if (statistic == null)
                {
                    // These are added to the bag that already holds @BoxId and @Date, so the
                    // INSERT reuses those two values.
                    parameters.Add("@Id", Guid.NewGuid().ToString());
                    parameters.Add("@QuantityOfUse", 1);
                    parameters.Add("@TotalTime", totalMinutes);

                    return await _sqLiteRepository.ExecuteNonQueryBoolAsync(@"
                            INSERT INTO BoxClientStatistic 
                            (Id, BoxId, Date, QuantityOfUse, TotalTime) VALUES (@Id, @BoxId, @Date, @QuantityOfUse, @TotalTime)
                        ", parameters);
                }


                // The prefix increment also raises QuantityOfUse on the fetched object before its
                // new value is bound.
                parameters.Add("@QuantityOfUse", ++statistic.QuantityOfUse);
                parameters.Add("@TotalTime", statistic.TotalTime + totalMinutes);

                // The existing row is matched again by BoxId and Date rather than by its Id.
                return await _sqLiteRepository.ExecuteNonQueryBoolAsync(@"
                            UPDATE BoxClientStatistic 
                            SET QuantityOfUse = @QuantityOfUse,
                                TotalTime = @TotalTime
                            WHERE BoxId = @BoxId AND Date = @Date
                        ", parameters);

            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// The LEFT JOINs keep a statistic whose box or stack row is missing, leaving those numbers
        /// null. Since ChangeQuantity keeps one row per day, several rows can match a box, and
        /// GetOneAsync decides which one is returned.
        /// </summary>
        public Task<BoxClientStatistic> GetByBoxId(Guid boxId)
        {
            try
            {
                var parameters = new DynamicParameters();
                parameters.Add("@BoxId", boxId.ToString());

                return _sqLiteRepository.GetOneAsync<BoxClientStatistic>(@"
                        SELECT BCS.Id, 
		                    BCS.BoxId, 
                            B.Number AS BoxNumber, 
		                    S.Number AS StackNumber,
		                    BCS.Date,
		                    BCS.QuantityOfUse,
		                    BCS.TotalTime
                        FROM BoxClientStatistic AS BCS
                        LEFT JOIN Boxes AS B ON B.Id = BCS.BoxId COLLATE NOCASE
                        LEFT JOIN Stacks AS S ON S.Id = B.StackId COLLATE NOCASE
                        WHERE BoxId = @BoxId COLLATE NOCASE 
                    ", parameters);
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Returns every day's row for every box, with the same joined columns as GetByBoxId and no
        /// ordering.
        /// </summary>
        public Task<IEnumerable<BoxClientStatistic>> GetAll()
        {
            try
            {
                return _sqLiteRepository.GetManyAsync<BoxClientStatistic>(@"
                        SELECT BCS.Id, 
		                    BCS.BoxId, 
                            B.Number AS BoxNumber, 
		                    S.Number AS StackNumber,
		                    BCS.Date,
		                    BCS.QuantityOfUse,
		                    BCS.TotalTime
                        FROM BoxClientStatistic AS BCS
                        LEFT JOIN Boxes AS B ON B.Id = BCS.BoxId COLLATE NOCASE
                        LEFT JOIN Stacks AS S ON S.Id = B.StackId COLLATE NOCASE
                    ");
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }
    }
}
