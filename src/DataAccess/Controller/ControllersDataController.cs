/*
 * Keeps controller records in the SQLite Controllers table through the injected ISqLiteRepository,
 * with Dapper DynamicParameters for any query that takes input. Rows can be added with a plain
 * insert or an insert-or-update keyed on Id, and the IsWorking flag or the port of all rows can be
 * changed. Reads return all controllers, one by SlaveId or Id, or the largest SlaveId. Every
 * method logs an exception thrown while it builds or starts its query, then rethrows it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using LuggageBox.BasicStructure.Entities;
using LuggageBox.BasicStructure.Helpers;
using Serilog;

namespace LuggageBox.BasicStructure.DataAccess.Controller
{
    public class ControllersDataController
    {
        private readonly ISqLiteRepository _sqLiteRepository;
        /// <summary>
        /// Evaluated on each use, so it takes the Log.Logger current at that moment, tagged with
        /// this class as the source context.
        /// </summary>
        private static ILogger Logger => Log.Logger.ForContext<ControllersDataController>();

        public ControllersDataController(ISqLiteRepository sqLiteRepository)
        {
            _sqLiteRepository = sqLiteRepository;
        }


        /// <summary>
        /// Plain insert of all columns including CommunicationProtocol; unlike InsertOrUpdateAsync
        /// it does not handle an Id that is already present, so it relies on the database to reject
        /// or accept it.
        /// </summary>
        public Task<bool> CreateAsync(Entities.Controller model)
        {
            try
            {
                var parameters = new DynamicParameters();
                parameters.Add("@Id", model.Id.ToString(), System.Data.DbType.String);
                parameters.Add("@SlaveId", model.SlaveId, System.Data.DbType.Int32);
                parameters.Add("@PortName", model.PortName, System.Data.DbType.String);
                parameters.Add("@BoundRate", model.BoundRate, System.Data.DbType.Int32);
                parameters.Add("@FirmwareVersion", model.FirmwareVersion, System.Data.DbType.String);
                parameters.Add("@HardwareVersion", model.HardwareVersion, System.Data.DbType.String);
                parameters.Add("@SoftwareVersion", model.SoftwareVersion, System.Data.DbType.String);
                // The serial number is stored as its string form.
                parameters.Add("@SerialNumber", model.SerialNumber.ToString(), System.Data.DbType.String);
                parameters.Add("@IsWorking", model.IsWorking, System.Data.DbType.Boolean);
                // No DbType is given here, so Dapper infers the parameter type from the property's
                // runtime type.
                parameters.Add("@CommunicationProtocol", model.CommunicationProtocol);
                return _sqLiteRepository.ExecuteNonQueryBoolAsync(
                    """

                                            INSERT INTO Controllers (Id, SlaveId, PortName, BoundRate, FirmwareVersion, SoftwareVersion, HardwareVersion, SerialNumber, IsWorking, CommunicationProtocol) 
                                            VALUES (@Id, @SlaveId, @PortName, @BoundRate, @FirmwareVersion, @SoftwareVersion, @HardwareVersion, @SerialNumber, @IsWorking, @CommunicationProtocol)
                                        
                    """, parameters);
            }
            catch (Exception e)
            {
                Logger.Here().Error(e, e.Message);
                throw;
            }
        }
        
        /// <summary>
        /// SQLite's ON CONFLICT(Id) needs a unique or primary-key constraint on Id to act on. An
        /// existing row with the same Id gets the listed columns overwritten; CommunicationProtocol
        /// is not part of this statement, so an update keeps the stored value and a new row gets
        /// the column's default.
        /// </summary>
        public Task<bool> InsertOrUpdateAsync(Entities.Controller model)
        {
            try
            {
                var parameters = new DynamicParameters();
                parameters.Add("@Id", model.Id.ToString(), System.Data.DbType.String);
                parameters.Add("@SlaveId", model.SlaveId, System.Data.DbType.Int32);
                parameters.Add("@PortName", model.PortName, System.Data.DbType.String);
                parameters.Add("@BoundRate", model.BoundRate, System.Data.DbType.Int32);
                parameters.Add("@FirmwareVersion", model.FirmwareVersion, System.Data.DbType.String);
                parameters.Add("@HardwareVersion", model.HardwareVersion, System.Data.DbType.String);
                parameters.Add("@SoftwareVersion", model.SoftwareVersion, System.Data.DbType.String);
                parameters.Add("@SerialNumber", model.SerialNumber.ToString(), System.Data.DbType.String);
                parameters.Add("@IsWorking", model.IsWorking, System.Data.DbType.Boolean);
                return _sqLiteRepository.ExecuteNonQueryBoolAsync(
                    """

                                            INSERT INTO Controllers (Id, SlaveId, PortName, BoundRate, FirmwareVersion, SoftwareVersion, HardwareVersion, SerialNumber, IsWorking)
                                            VALUES(@Id, @SlaveId, @PortName, @BoundRate, @FirmwareVersion, @SoftwareVersion, @HardwareVersion, @SerialNumber, @IsWorking)
                                            ON CONFLICT(Id) DO UPDATE
                                            SET SlaveId=@SlaveId,
                                            PortName=@PortName, 
                                            BoundRate=@BoundRate,
                                            FirmwareVersion=@FirmwareVersion,
                                            SoftwareVersion=@SoftwareVersion,
                                            HardwareVersion=@HardwareVersion,
                                            SerialNumber=@SerialNumber,
                                            IsWorking=@IsWorking
                                            Where Id=@Id
                                        
                    """, parameters);
            }
            catch (Exception e)
            {
                Logger.Here().Error(e, e.Message);
                throw;
            }
        }

        public Task<bool> SetIsWorkingStatusById(Guid controllerId, bool isWorking)
        {
            try
            {
                var parameters = new DynamicParameters();
                parameters.Add("@Id", controllerId.ToString(), System.Data.DbType.String);
                // The bool type is inferred by Dapper because no DbType is passed.
                parameters.Add("@IsWorking", isWorking);
                // Returns the repository's bool for the statement; an Id with no row simply
                // updates nothing.
                return _sqLiteRepository.ExecuteNonQueryBoolAsync(
                    """

                                            UPDATE Controllers 
                                            SET IsWorking=@IsWorking
                                            WHERE Id=@Id
                                        
                    """, parameters);
            }
            catch (Exception e)
            {
                Logger.Here().Error(e, e.Message);
                throw;
            }
        }

        /// <summary>
        /// Deletes every controller row.
        /// </summary>
        public Task<bool> RemoveAll()
        {
            try
            {
                return _sqLiteRepository.ExecuteNonQueryBoolAsync(
                    """

                                            DELETE FROM Controllers
                                        
                    """);
            }
            catch (Exception e)
            {
                Logger.Here().Error(e, e.Message);
                throw;
            }
        }

        /// <summary>
        /// There is no WHERE clause, so every controller row gets the same port name; for example,
        /// passing a port name moves all rows to it at once.
        /// </summary>
        public Task<bool> ChangePortForAllControllers(string comPort)
        {
            try
            {
                var parameters = new DynamicParameters();
                parameters.Add("@PortName", comPort, DbType.String);

                return _sqLiteRepository.ExecuteNonQueryBoolAsync(
                    """

                                            UPDATE Controllers SET PortName=@PortName
                                        
                    """, parameters);
            }
            catch (Exception e)
            {
                Logger.Here().Error(e, e.Message);
                throw;
            }
        }

        public Task<IEnumerable<Entities.Controller>> GetAllAsync()
        {
            try
            {
                return _sqLiteRepository.GetManyAsync<Entities.Controller>(
                    """

                                            SELECT * FROM Controllers
                                        
                    """);
            }
            catch (Exception e)
            {
                Logger.Here().Error(e, e.Message);
                throw;
            }
        }

        /// <summary>
        /// Looks the controller up by its SlaveId; how no match or several matches are returned
        /// depends on the repository's GetOneAsync.
        /// </summary>
        public Task<Entities.Controller> GetBySlaveIdAsync(int slaveId)
        {
            try
            {
                var parameters = new DynamicParameters();
                parameters.Add("@SlaveId", slaveId, DbType.Int32);
                return _sqLiteRepository.GetOneAsync<Entities.Controller>(
                    """

                                            SELECT * FROM Controllers WHERE SlaveId = @SlaveId
                                        
                    """, parameters);
            }
            catch (Exception e)
            {
                Logger.Here().Error(e, e.Message);
                throw;
            }
        }

        /// <summary>
        /// Id is compared as exact text with no NOCASE collation, so it matches only Ids stored in
        /// the same letter case as Guid.ToString produces.
        /// </summary>
        public Task<Entities.Controller> GetById(Guid id)
        {
            try
            {
                var parameters = new DynamicParameters();
                parameters.Add("@Id", id.ToString(), System.Data.DbType.String);
                return _sqLiteRepository.GetOneAsync<Entities.Controller>(
                    """

                                            SELECT * FROM Controllers WHERE Id = @Id
                                        
                    """, parameters);
            }
            catch (Exception e)
            {
                Logger.Here().Error(e, e.Message);
                throw;
            }
        }

        /// <summary>
        /// Loads every controller and takes the maximum in memory; with SlaveIds 1, 3 and 2 it
        /// returns 3.
        /// </summary>
        public async Task<int> GetMaxSlaveIdAsync()
        {
            try
            {
                var res = await _sqLiteRepository.GetManyAsync<Entities.Controller>(
                    """

                                            SELECT * FROM Controllers
                                        
                    """);
                // A null or empty result returns 0, which keeps Max from throwing on an empty
                // sequence.
                if (res is null || !res.Any())
                    return 0;
                return res.Max(x => x.SlaveId);
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }
    }
}
