/*
 * Reads and writes rows of the Stacks table through the injected repository. Each method builds
 * SQL text and Dapper parameters and returns the repository's task without awaiting it. Writes go
 * through ExecuteNonQueryBoolAsync, and reads go through GetOneAsync or GetManyAsync mapped to
 * StackBase. Stack ids are bound as Guid strings, so every lookup compares text and depends on
 * rows having been written in the same form. Deleting one stack also detaches locks and removes
 * its boxes and stack-light rows, while RemoveAll clears only Stacks.
 */
using LuggageBox.BasicStructure.Entities;
using LuggageBox.BasicStructure.Helpers;
using Serilog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dapper;

namespace LuggageBox.BasicStructure.DataAccess.Controller
{
    public class StacksDataController
    {
        /// <summary>
        /// Supplied by the constructor and never replaced; every query in this class runs through
        /// it.
        /// </summary>
        private readonly ISqLiteRepository _sqLiteRepository;

        /// <summary>
        /// Built anew on each access from the current global Serilog logger, with this class as its
        /// source context.
        /// </summary>
        private static ILogger Logger => Log.Logger.ForContext<StacksDataController>();

        public StacksDataController(ISqLiteRepository sqLiteRepository)
        {
            _sqLiteRepository = sqLiteRepository;
        }

        public Task<bool> CreateAsync(StackBase model)
        {
            // A null model fails at model.Id here, before any task exists, so the catch logs it.
            // Database errors fault the returned task instead, which bypasses this catch, so they
            // reach the awaiting caller without being logged here.
            try
            {
                var param = new DynamicParameters();
                // Guid.ToString() gives the hyphenated text form, and every Id comparison in this
                // class binds that same form, so stored ids must match it exactly.
                param.Add("@Id", model.Id.ToString());
                param.Add("@Number", model.Number);
                param.Add("@Description", model.Description);
                param.Add("@OrderBy", model.OrderBy);
                param.Add("@Type", model.Type);
                param.Add("@Options", model.Options);

                // This is a plain insert with no conflict clause. The upsert below relies on Id
                // being unique, so reusing an existing Id fails here; InsertOrUpdateAsync is the
                // call that overwrites an existing row.
                return _sqLiteRepository.ExecuteNonQueryBoolAsync(@"
                    INSERT INTO Stacks (
                        Id,
                        Number,
                        Description,
                        OrderBy,
                        Type,
                        Options) 
                      VALUES (
                        @Id,
                        @Number,
                        @Description,
                        @OrderBy,
                        @Type,
                        @Options)
                    ", param);
            }
            catch (Exception e)
            {
                Logger.Here().Error(e, e.Message);
                throw;
            }
        }

        public Task<bool> UpdateAsync(StackBase model)
        {
            try
            {
                var param = new DynamicParameters();
                param.Add("@Id", model.Id.ToString());
                param.Add("@Number", model.Number);
                param.Add("@Description", model.Description);
                param.Add("@OrderBy", model.OrderBy);
                param.Add("@Type", model.Type);
                param.Add("@Options", model.Options);

                // Overwrites every column except Id from the model, so fields left unset on the
                // model replace the stored values; an Id that matches no row changes nothing.
                return _sqLiteRepository.ExecuteNonQueryBoolAsync(@"
                        UPDATE Stacks 
                        SET Number = @Number,
                        Description = @Description,
                        OrderBy = @OrderBy,
                        Type = @Type,
                        Options = @Options
                        Where Id = @Id
                    ", param);
            }
            catch (Exception e)
            {
                Logger.Here().Error(e, e.Message);
                throw;
            }
        }

        public Task<bool> UpdateStackNumberAsync(Guid stackId, int newNumber)
        {
            try
            {
                // Changes only Number, leaving description, ordering, type and options as they
                // are.
                var param = new DynamicParameters();
                param.Add("@Id", stackId.ToString());
                param.Add("@Number", newNumber);

                return _sqLiteRepository.ExecuteNonQueryBoolAsync(@"
                        UPDATE Stacks 
                        SET Number = @Number
                        Where Id = @Id
                    ", param);
            }
            catch (Exception e)
            {
                Logger.Here().Error(e, e.Message);
                throw;
            }
        }

        public Task<bool> InsertOrUpdateAsync(StackBase model)
        {
            try
            {
                var param = new DynamicParameters();
                param.Add("@Id", model.Id.ToString());
                param.Add("@Number", model.Number);
                param.Add("@Description", model.Description);
                param.Add("@OrderBy", model.OrderBy);
                param.Add("@Type", model.Type);
                param.Add("@Options", model.Options);

                // SQLite upsert: ON CONFLICT(Id) needs Id to be unique. On a conflict, the
                // existing row takes the new values, and the WHERE matches that same row, so the
                // update is never skipped.
                return _sqLiteRepository.ExecuteNonQueryBoolAsync(@"
                        INSERT INTO Stacks (Id, Number, Description, OrderBy, Type, Options) 
                        VALUES (@Id, @Number, @Description, @OrderBy, @Type, @Options)
                        ON CONFLICT(Id) DO UPDATE 
                        SET Number = @Number,
                        Description = @Description, 
                        OrderBy = @OrderBy,
                        Type = @Type,
                        Options = @Options
                        Where Id = @Id 
                    ", param);
            }
            catch (Exception e)
            {
                Logger.Here().Error(e, e.Message);
                throw;
            }
        }

        public Task<bool> UpdateOptionsAsync(StackOptions model)
        {
            try
            {
                // Takes a StackOptions rather than a full StackBase, so only Options is written
                // for the given Id.
                var param = new DynamicParameters();
                param.Add("@Id", model.Id.ToString());
                param.Add("@Options", model.Options);

                return _sqLiteRepository.ExecuteNonQueryBoolAsync(@"
                        UPDATE Stacks 
                        SET Options = @Options
                        Where Id = @Id 
                    ", param);
            }
            catch (Exception e)
            {
                Logger.Here().Error(e, e.Message);
                throw;
            }
        }

        public Task<bool> RemoveAll()
        {
            try
            {
                // Clears Stacks only; unlike DeleteAsync, it leaves Boxes, StacksLight and
                // Locks.BoxId untouched.
                return _sqLiteRepository.ExecuteNonQueryBoolAsync(@"
                        DELETE FROM Stacks 
                    ");
            }
            catch (Exception e)
            {
                Logger.Here().Error(e, e.Message);
                throw;
            }
        }

        public Task<bool> DeleteAsync(Guid stackId)
        {
            try
            {
                var param = new DynamicParameters();
                param.Add("@Id", stackId.ToString());

                // The order matters. Locks are detached first because their subquery finds them by
                // joining Boxes, which the next statement deletes; run after it, the subquery
                // would match nothing and leave locks pointing at removed boxes. Boxes and
                // StacksLight rows are removed before the Stacks row itself.
                return _sqLiteRepository.ExecuteNonQueryBoolAsync(@"
                        UPDATE Locks SET BoxId = NULL
                        WHERE Id IN (SELECT L.Id
			                        FROM Locks as L
			                        INNER JOIN Boxes as B on B.Id = L.BoxId
			                        WHERE B.StackId = @Id);
                        DELETE FROM Boxes WHERE StackId = @Id;
                        DELETE FROM StacksLight WHERE StackId = @Id;
                        DELETE FROM Stacks WHERE Id = @Id
                    ", param);
            }
            catch (Exception e)
            {
                Logger.Here().Error(e, e.Message);
                throw;
            }
        }

        public Task<StackBase> GetByIdAsync(Guid stackId)
        {
            try
            {
                var param = new DynamicParameters();
                param.Add("@Id", stackId.ToString());

                return _sqLiteRepository.GetOneAsync<StackBase>(@"
                        SELECT * FROM Stacks WHERE Id = @Id
                    ", param);
            }
            catch (Exception e)
            {
                Logger.Here().Error(e, e.Message);
                throw;
            }
        }

        public Task<StackBase> GetByBoxIdAsync(Guid boxId)
        {
            try
            {
                var param = new DynamicParameters();
                param.Add("@Id", boxId.ToString());

                // The query starts from Boxes, so an unknown box id yields no row, while a box
                // whose StackId matches no stack yields a row with every stack column null.
                return _sqLiteRepository.GetOneAsync<StackBase>(@"
                        SELECT S.* 
                        FROM Boxes as B
                        LEFT JOIN Stacks as S ON S.Id = B.StackId
                        WHERE B.Id = @Id
                    ", param);
            }
            catch (Exception e)
            {
                Logger.Here().Error(e, e.Message);
                throw;
            }
        }

        public Task<IEnumerable<StackBase>> GetAllAsync()
        {
            try
            {
                return _sqLiteRepository.GetManyAsync<StackBase>(@"
                        SELECT * FROM Stacks
                    ");
            }
            catch (Exception e)
            {
                Logger.Here().Error(e, e.Message);
                throw;
            }
        }

        public Task<StackBase> GetMasterStack()
        {
            try
            {
                // WHERE B.IsMaster drops the null-padded rows from the LEFT JOIN. Only stacks
                // holding a box flagged as master remain, one row per such box, and GetOneAsync
                // receives all of them.
                return _sqLiteRepository.GetOneAsync<StackBase>(@"
                        SELECT 
                            ST.* 
                        FROM 
                           Stacks ST 
                        LEFT JOIN Boxes B 
                            ON ST.Id = B.StackId 
                        WHERE B.IsMaster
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
