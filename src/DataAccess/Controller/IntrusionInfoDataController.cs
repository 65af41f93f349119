/*
 * Stores intrusion records in the SQLite IntrusionInfo table through the injected repository, one
 * parameterized statement per call. Guid keys are bound in their string form, so every lookup and
 * update matches on text. Each method returns the repository's task directly and logs, then
 * rethrows, any exception it catches. The NotifiedServer column lets callers find records not yet
 * reported with GetAllNotNotifiedServerAsync and then mark them with UpdateNotifiedServerAsync.
 */
using Dapper;
using LuggageBox.BasicStructure.Entities;
using LuggageBox.BasicStructure.Helpers;
using System;
using System.Threading.Tasks;

namespace LuggageBox.BasicStructure.DataAccess.Controller
{
	public class IntrusionInfoDataController
	{
		/// <summary>
		/// The only instance state; every method sends its statement through it.
		/// </summary>
		private readonly ISqLiteRepository _sqLiteRepository;

		/// <summary>
		/// Expression-bodied, so a logger tagged with this type is built on each access rather than
		/// cached.
		/// </summary>
		private static Serilog.ILogger Logger => Serilog.Log.Logger.ForContext<IntrusionInfoDataController>();

		public IntrusionInfoDataController(ISqLiteRepository sqLiteRepository)
		{
			_sqLiteRepository = sqLiteRepository;
		}

		public Task<bool> CreateAsync(IntrusionInfo model)
		{
			// The task is returned without being awaited, so this block catches only exceptions
			// thrown while binding parameters or starting the call. A failure that surfaces inside
			// the returned task reaches whoever awaits it.
			try
			{
				var parameters = new DynamicParameters();
				// Guid.ToString() yields 32 lowercase hex digits in 8-4-4-4-12 groups, and that
				// text is what the Id column holds.
				parameters.Add("@Id", model.Id.ToString());
				parameters.Add("@BoxId", model.BoxId.ToString());
				parameters.Add("@LockId", model.LockId.ToString());
				parameters.Add("@DateTime", model.DateTime);
				parameters.Add("@Canceled", model.Canceled);
				parameters.Add("@NotifiedServer", model.NotifiedServer);

				return _sqLiteRepository.ExecuteNonQueryBoolAsync(@"
                        INSERT INTO IntrusionInfo (
                             Id,
                             BoxId,
                             LockId,
                             DateTime,
                             Canceled,
                             NotifiedServer
                         ) VALUES (
                             @Id,
                             @BoxId,
                             @LockId,
                             @DateTime,
                             @Canceled,
                             @NotifiedServer
                        )
                    ", parameters);
			}
			catch (Exception ex)
			{
				Logger.Here().Error(ex, ex.Message);
				// A bare throw keeps the original stack trace after logging.
				throw;
			}
		}

		/// <summary>
		/// Overwrites every column of the matching row, so fields left at their defaults in the
		/// model replace the stored values. Id is only the match key and is never changed.
		/// </summary>
		public Task<bool> UpdateAsync(IntrusionInfo model)
		{
			try
			{
				var parameters = new DynamicParameters();
				parameters.Add("@Id", model.Id.ToString());
				parameters.Add("@BoxId", model.BoxId.ToString());
				parameters.Add("@LockId", model.LockId.ToString());
				parameters.Add("@DateTime", model.DateTime);
				parameters.Add("@Canceled", model.Canceled);
				parameters.Add("@NotifiedServer", model.NotifiedServer);

				return _sqLiteRepository.ExecuteNonQueryBoolAsync(@"
                        UPDATE IntrusionInfo 
                        SET BoxId = @BoxId,
                        LockId = @LockId, 
                        DateTime = @DateTime,
                        Canceled = @Canceled,
                        NotifiedServer = @NotifiedServer
                        Where Id = @Id
                    ", parameters);
			}
			catch (Exception ex)
			{
				Logger.Here().Error(ex, ex.Message);
				throw;
			}
		}

		/// <summary>
		/// Changes only Canceled and leaves the rest of the row as stored.
		/// </summary>
		public Task<bool> UpdateStatusAsync(Guid id, bool canceled)
		{
			try
			{
				var parameters = new DynamicParameters();
				parameters.Add("@Id", id.ToString());
				parameters.Add("@Canceled", canceled);

				return _sqLiteRepository.ExecuteNonQueryBoolAsync(@"
                        UPDATE IntrusionInfo 
                        SET Canceled = @Canceled
                        Where Id = @Id
                    ", parameters);
			}
			catch (Exception ex)
			{
				Logger.Here().Error(ex, ex.Message);
				throw;
			}
		}

		/// <summary>
		/// Once this sets true, the record drops out of GetAllNotNotifiedServerAsync's results.
		/// </summary>
		public Task<bool> UpdateNotifiedServerAsync(Guid id, bool notifiedServer)
		{
			try
			{
				var parameters = new DynamicParameters();
				parameters.Add("@Id", id.ToString());
				parameters.Add("@NotifiedServer", notifiedServer);

				return _sqLiteRepository.ExecuteNonQueryBoolAsync(@"
                        UPDATE IntrusionInfo 
                        SET NotifiedServer = @NotifiedServer
                        Where Id = @Id
                    ", parameters);
			}
			catch (Exception ex)
			{
				Logger.Here().Error(ex, ex.Message);
				throw;
			}
		}

		/// <summary>
		/// An unfiltered DELETE that empties the whole table.
		/// </summary>
		public Task<bool> RemoveAll()
		{
			try
			{
				return _sqLiteRepository.ExecuteNonQueryBoolAsync(@"
                        DELETE FROM IntrusionInfo
                    ");
			}
			catch (Exception ex)
			{
				Logger.Here().Error(ex, ex.Message);
				throw;
			}
		}
		public Task<bool> DeleteAsync(Guid id)
		{
			try
			{
				var parameters = new DynamicParameters();
				parameters.Add("@Id", id.ToString());

				return _sqLiteRepository.ExecuteNonQueryBoolAsync(@"
                        DELETE FROM IntrusionInfo WHERE Id = @Id
                    ", parameters);
			}
			catch (Exception ex)
			{
				Logger.Here().Error(ex, ex.Message);
				throw;
			}
		}

		public Task<System.Collections.Generic.IEnumerable<IntrusionInfo>> GetAllAsync()
		{
			try
			{
				return _sqLiteRepository.GetManyAsync<IntrusionInfo>(@"
                        SELECT * FROM IntrusionInfo
                    ");
			}
			catch (Exception ex)
			{
				Logger.Here().Error(ex, ex.Message);
				throw;
			}
		}
		public Task<IntrusionInfo> GetByIdAsync(Guid id)
		{
			try
			{
				var parameters = new DynamicParameters();
				parameters.Add("@Id", id.ToString());

				// COLLATE NOCASE makes the text match case-insensitive, so an Id stored in
				// uppercase still matches the lowercase string from Guid.ToString().
				return _sqLiteRepository.GetOneAsync<IntrusionInfo>(@"
                        SELECT *
                        FROM IntrusionInfo AS B
                        WHERE Id = @Id COLLATE NOCASE
                    ", parameters);
			}
			catch (Exception ex)
			{
				Logger.Here().Error(ex, ex.Message);
				throw;
			}
		}

		/// <summary>
		/// Binds the literal false so that only rows whose NotifiedServer flag was never set true
		/// are returned.
		/// </summary>
		public Task<System.Collections.Generic.IEnumerable<IntrusionInfo>> GetAllNotNotifiedServerAsync()
		{
			try
			{
				var parameters = new DynamicParameters();
				parameters.Add("@NotifiedServer", false);

				return _sqLiteRepository.GetManyAsync<IntrusionInfo>(@"
                        SELECT *
                        FROM IntrusionInfo
                        WHERE NotifiedServer = @NotifiedServer COLLATE NOCASE
                    ", parameters);
			}
			catch (Exception ex)
			{
				Logger.Here().Error(ex, ex.Message);
				throw;
			}
		}
	}
}
