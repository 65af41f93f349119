/*
 * Stores lock records in the SQLite Locks table and tracks which box each lock is assigned to,
 * working through the injected repository. BoxId and ControllerId hold a Guid's string form, or
 * NULL when the model carries Guid.Empty, so an unassigned lock is one whose BoxId IS NULL.
 * AddBoxToLock assigns a box, while ClearLocksForBox and RemoveAllFromStack release locks by
 * setting BoxId back to NULL and leave the Boxes rows untouched. Every method returns the
 * repository's task and logs, then rethrows, exceptions thrown before that task is returned.
 */
using Dapper;
using LuggageBox.BasicStructure.Entities;
using LuggageBox.BasicStructure.Helpers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LuggageBox.BasicStructure.DataAccess.Controller
{
	public class LocksDataController
	{
		private readonly ISqLiteRepository _sqLiteRepository;

		private static Serilog.ILogger Logger => Serilog.Log.Logger.ForContext<LocksDataController>();

		public LocksDataController(ISqLiteRepository sqLiteRepository)
		{
			_sqLiteRepository = sqLiteRepository;
		}

		public Task<bool> CreateAsync(Lock model)
		{
			try
			{
				var parameters = new DynamicParameters();
				parameters.Add("@Id", model.Id.ToString());
				// Guid.Empty becomes NULL, so a lock with no controller is stored as SQL NULL
				// rather than as a Guid string.
				parameters.Add("@ControllerId", model.ControllerId != Guid.Empty ? model.ControllerId.ToString() : null);
				parameters.Add("@HardwareId", model.HardwareId);
				// The same mapping applies to BoxId, so a model with Guid.Empty is inserted as a
				// free lock that GetAllNotUsedAsync returns.
				parameters.Add("@BoxId", model.BoxId != Guid.Empty ? model.BoxId.ToString() : null);
				parameters.Add("@Disable", model.Disable);

				return _sqLiteRepository.ExecuteNonQueryBoolAsync(@"
                        INSERT INTO Locks (Id, ControllerId, HardwareId, BoxId, Disable) VALUES (@Id, @ControllerId, @HardwareId, @BoxId, @Disable)
                    ", parameters);
			}
			catch (Exception ex)
			{
				Logger.Here().Error(ex, ex.Message);
				throw;
			}
		}
		/// <summary>
		/// Uses a SQLite upsert that inserts a new row, or updates the other four columns when Id
		/// already exists. ON CONFLICT(Id) requires a unique or primary-key constraint on Id, or
		/// SQLite rejects the statement. An empty BoxId is bound as NULL here too, so upserting it
		/// releases the lock from its box.
		/// </summary>
		public Task<bool> InsertOrUpdateAsync(Lock model)
		{
			try
			{
				var parameters = new DynamicParameters();
				parameters.Add("@Id", model.Id.ToString());
				parameters.Add("@ControllerId", model.ControllerId != Guid.Empty ? model.ControllerId.ToString() : null);
				parameters.Add("@HardwareId", model.HardwareId);
				parameters.Add("@BoxId", model.BoxId != Guid.Empty ? model.BoxId.ToString() : null);
				parameters.Add("@Disable", model.Disable);

				return _sqLiteRepository.ExecuteNonQueryBoolAsync(@"
                          INSERT INTO Locks (Id, ControllerId, HardwareId, BoxId, Disable)
                          VALUES (@Id, @ControllerId, @HardwareId, @BoxId, @Disable)
                          ON CONFLICT(Id) DO UPDATE
                          SET ControllerId = @ControllerId,
                          HardwareId = @HardwareId,
                          BoxId = @BoxId,
                          Disable = @Disable
                          Where Id=@Id
                    ", parameters);
			}
			catch (Exception ex)
			{
				Logger.Here().Error(ex, ex.Message);
				throw;
			}
		}
		/// <summary>
		/// Deletes every lock row and leaves Controllers and Boxes as they are.
		/// </summary>
		public Task<bool> RemoveAll()
		{
			try
			{
				return _sqLiteRepository.ExecuteNonQueryBoolAsync(@"
                        DELETE FROM Locks
                    ");
			}
			catch (Exception ex)
			{
				Logger.Here().Error(ex, ex.Message);
				throw;
			}
		}
		/// <summary>
		/// This lookup has no COLLATE NOCASE, unlike the other Id and BoxId matches in this class.
		/// </summary>
		public Task<Lock> GetByIdAsync(Guid id)
		{
			try
			{
				var parameters = new DynamicParameters();
				parameters.Add("@Id", id.ToString());

				return _sqLiteRepository.GetOneAsync<Lock>(@"
                        SELECT * FROM Locks WHERE Id = @Id
                    ", parameters);
			}
			catch (Exception ex)
			{
				Logger.Here().Error(ex, ex.Message);
				throw;
			}
		}
		public Task<IEnumerable<Lock>> GetAllAsync()
		{
			try
			{
				return _sqLiteRepository.GetManyAsync<Lock>(@"
                        SELECT * FROM Locks
                    ");
			}
			catch (Exception ex)
			{
				Logger.Here().Error(ex, ex.Message);
				throw;
			}
		}
		public Task<IEnumerable<Lock>> GetByBoxIdAsync(Guid boxId)
		{
			try
			{
				var parameters = new DynamicParameters();
				parameters.Add("@BoxId", boxId.ToString());

				return _sqLiteRepository.GetManyAsync<Lock>(@"
                        SELECT * 
                        FROM Locks
                        WHERE BoxId = @BoxId COLLATE NOCASE
                    ", parameters);
			}
			catch (Exception ex)
			{
				Logger.Here().Error(ex, ex.Message);
				throw;
			}
		}
		public Task<Lock> GetByHardwareIdAndControllerSlaveId(int hardwareId, int controllerSlaveId)
		{
			try
			{
				var parameters = new DynamicParameters();
				parameters.Add("@HardwareId", hardwareId);
				parameters.Add("@SlaveId", controllerSlaveId);

				return _sqLiteRepository.GetOneAsync<Lock>(@"
                        SELECT L.* 
                        FROM Locks as L
                        LEFT JOIN Controllers AS C ON L.ControllerId = C.Id
                        WHERE L.HardwareId = @HardwareId AND C.SlaveId = @SlaveId
                    ", parameters);
			}
			catch (Exception ex)
			{
				Logger.Here().Error(ex, ex.Message);
				throw;
			}
		}
		public Task<IEnumerable<Lock>> GetByControllerId(Guid controllerId)
		{
			try
			{
				var parameters = new DynamicParameters();
				parameters.Add("@ControllerId", controllerId.ToString());

				return _sqLiteRepository.GetManyAsync<Lock>(@"
                        SELECT * 
                        FROM Locks
                        WHERE ControllerId = @ControllerId COLLATE NOCASE
                    ", parameters);
			}
			catch (Exception ex)
			{
				Logger.Here().Error(ex, ex.Message);
				throw;
			}
		}
		/// <summary>
		/// Depends on the Guid.Empty-to-NULL mapping and on the clearing methods below. A lock
		/// whose BoxId holds any string, even one naming a deleted box, does not count as free.
		/// </summary>
		public Task<IEnumerable<Lock>> GetAllNotUsedAsync()
		{
			try
			{

				return _sqLiteRepository.GetManyAsync<Lock>(@"
                        SELECT * FROM Locks WHERE BoxId IS NULL
                    ");
			}
			catch (Exception ex)
			{
				Logger.Here().Error(ex, ex.Message);
				throw;
			}
		}

		/// <summary>
		/// Releases every lock of one box at once, while locks of other boxes keep their
		/// assignment.
		/// </summary>
		public Task<bool> ClearLocksForBox(Guid boxId)
		{
			try
			{
				var parameters = new DynamicParameters();
				parameters.Add("@BoxId", boxId.ToString());

				return _sqLiteRepository.ExecuteNonQueryBoolAsync(@"
                        UPDATE Locks 
                        SET BoxId = NULL
                        Where BoxId = @BoxId COLLATE NOCASE
                    ", parameters);
			}
			catch (Exception ex)
			{
				Logger.Here().Error(ex, ex.Message);
				throw;
			}
		}
		/// <summary>
		/// Replaces whatever box the lock held. It does not check that the box exists or that the
		/// lock was free.
		/// </summary>
		public Task<bool> AddBoxToLock(Guid lockId, Guid boxId)
		{
			try
			{
				var parameters = new DynamicParameters();
				parameters.Add("@Id", lockId.ToString());
				parameters.Add("@BoxId", boxId.ToString());

				return _sqLiteRepository.ExecuteNonQueryBoolAsync(@"
                        UPDATE Locks 
                        SET BoxId = @BoxId
                        Where Id = @Id COLLATE NOCASE
                    ", parameters);
			}
			catch (Exception ex)
			{
				Logger.Here().Error(ex, ex.Message);
				throw;
			}
		}
		/// <summary>
		/// The subquery gathers the Ids of all boxes in the stack, and COLLATE NOCASE on BoxId
		/// makes the membership test case-insensitive. Every lock assigned to any of those boxes is
		/// released, and the boxes themselves remain.
		/// </summary>
		public Task<bool> RemoveAllFromStack(Guid stackId)
		{
			try
			{
				var parameters = new DynamicParameters();
				parameters.Add("@StackId", stackId.ToString());

				return _sqLiteRepository.ExecuteNonQueryBoolAsync(@"
                        UPDATE Locks 
                        SET BoxId = NULL 
                        WHERE BoxId COLLATE NOCASE IN (SELECT b.Id FROM Boxes b WHERE b.StackId = @StackId COLLATE NOCASE)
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
