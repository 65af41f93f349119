/*
 * Reads and writes rows of the AdvancedSettings SQLite table through the injected repository, one
 * SQL statement per method. Each method fills a Dapper DynamicParameters bag, passes its SQL to
 * the repository and returns the repository's task without awaiting it, so callers await the
 * database work themselves. Ids are passed as Guid strings and matched case-insensitively. The
 * Type-keyed methods send the enum as its integer value. Caught exceptions are logged and rethrown
 * unchanged.
 */
using Dapper;
using LuggageBox.BasicStructure.Entities;
using LuggageBox.BasicStructure.Entities.Enums;
using LuggageBox.BasicStructure.Helpers;

namespace LuggageBox.BasicStructure.DataAccess.Controller
{
    public class AdvancedSettingsDataController
    {
        /// <summary>
        /// The only instance state, shared by every method, so the methods can be called in any
        /// order.
        /// </summary>
        private readonly ISqLiteRepository _sqLiteRepository;

        /// <summary>
        /// Built on each access from the global Serilog logger, so it follows whatever logger is
        /// configured at call time, and each event is tagged with this class as its source context.
        /// </summary>
        static Serilog.ILogger Logger => Serilog.Log.Logger.ForContext<AdvancedSettingsDataController>();


        public AdvancedSettingsDataController(ISqLiteRepository sqLiteRepository)
        {
            _sqLiteRepository = sqLiteRepository;
        }

        /// <summary>
        /// Inserts one row with all five columns taken from the model; the Id is written in string
        /// form, the same form the Id-based lookups and updates pass, so they can find it later.
        /// </summary>
        public Task<bool> CreateAsync(AdvancedSettings model)
        {
            // Because the task is returned without await, this catch sees only exceptions thrown
            // while building parameters or starting the call; errors raised later inside the task
            // reach the caller without being logged here.
            try
            {
                var parameters = new DynamicParameters();
                parameters.Add("@Id", model.Id.ToString());
                parameters.Add("@Name", model.Name);
                parameters.Add("@Type", model.Type);
                parameters.Add("@Enabled", model.Enabled);
                parameters.Add("@Options", model.Options);

                return _sqLiteRepository.ExecuteNonQueryBoolAsync(@"
                        INSERT INTO AdvancedSettings (
                             Id,
                             Name,
                             Type,
                             Enabled,
                             Options
                         ) VALUES (
                             @Id,
                             @Name,
                             @Type,
                             @Enabled,
                             @Options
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
        /// COLLATE NOCASE makes the Id comparison ignore letter case, so a row whose Id was stored
        /// in upper case still matches the lower-case text Guid.ToString produces.
        /// </summary>
        public Task<AdvancedSettings> GetByIdAsync(Guid id)
        {
            try
            {
                var parameters = new DynamicParameters();
                parameters.Add("@Id", id.ToString());

                return _sqLiteRepository.GetOneAsync<AdvancedSettings>(@"
                        SELECT *
                        FROM AdvancedSettings AS B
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
        /// The enum is cast to int so the parameter is bound as a number; if several rows share a
        /// type, GetOneAsync decides which one comes back.
        /// </summary>
        public Task<AdvancedSettings> GetByTypeAsync(TypeAdvancedSetting type)
        {
            try
            {
                var parameters = new DynamicParameters();
                parameters.Add("@Type", (int)type);

                return _sqLiteRepository.GetOneAsync<AdvancedSettings>(@"
                        SELECT *
                        FROM AdvancedSettings AS B
                        WHERE Type = @Type COLLATE NOCASE
                    ", parameters);
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Reads only the Options column for a type, typed as a nullable string because that column
        /// can hold NULL.
        /// </summary>
        public Task<String?> GetOptionsByTypeAsync(TypeAdvancedSetting type)
        {
            try
            {
                var parameters = new DynamicParameters();
                parameters.Add("@Type", (int)type);

                return _sqLiteRepository.GetOneAsync<string?>(@"
                        SELECT Options
                        FROM AdvancedSettings AS B
                        WHERE Type = @Type COLLATE NOCASE
                    ", parameters);
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Returns every row with no filter or ORDER BY, so row order is whatever SQLite yields.
        /// </summary>
        public Task<IEnumerable<AdvancedSettings>> GetAllAsync()
        {
            try
            {
                return _sqLiteRepository.GetManyAsync<AdvancedSettings>(@"
                        SELECT * FROM AdvancedSettings
                    ");
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Overwrites Name, Type, Enabled and Options of the row whose Id matches; the Id itself is
        /// never changed, and a model whose Id matches no row changes nothing.
        /// </summary>
        public Task<bool> UpdateAsync(AdvancedSettings model)
        {
            try
            {
                var parameters = new DynamicParameters();
                parameters.Add("@Id", model.Id.ToString());
                parameters.Add("@Name", model.Name);
                parameters.Add("@Type", model.Type);
                parameters.Add("@Enabled", model.Enabled);
                parameters.Add("@Options", model.Options);

                return _sqLiteRepository.ExecuteNonQueryBoolAsync(@"
                        UPDATE AdvancedSettings 
                        SET Name = @Name,
                        Type = @Type, 
                        Enabled = @Enabled,
                        Options = @Options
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
        /// Changes only Enabled on the row with this Id and leaves the other columns as they are.
        /// </summary>
        public Task<bool> UpdateEnabledStatusAsync(Guid id, bool enabled)
        {
            try
            {
                var parameters = new DynamicParameters();
                parameters.Add("@Id", id.ToString());
                parameters.Add("@Enabled", enabled);

                return _sqLiteRepository.ExecuteNonQueryBoolAsync(@"
                        UPDATE AdvancedSettings 
                        SET Enabled = @Enabled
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
        /// Type-keyed overload: it sets Enabled on every row with this Type, not just one, and
        /// matches Type as a plain number without COLLATE NOCASE.
        /// </summary>
        public Task<bool> UpdateEnabledStatusAsync(TypeAdvancedSetting type, bool enabled)
        {
            try
            {
                var parameters = new DynamicParameters();
                parameters.Add("@Type", (int)type);
                parameters.Add("@Enabled", enabled);

                return _sqLiteRepository.ExecuteNonQueryBoolAsync(@"
                        UPDATE AdvancedSettings 
                        SET Enabled = @Enabled
                        Where Type = @Type
                    ", parameters);
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Replaces Options on every row of the given type; Name and Enabled are left untouched.
        /// </summary>
        public Task<bool> UpdateOptionsAsync(TypeAdvancedSetting type, string options)
        {
            try
            {
                var parameters = new DynamicParameters();
                parameters.Add("@Type", (int)type);
                parameters.Add("@Options", options);

                return _sqLiteRepository.ExecuteNonQueryBoolAsync(@"
                        UPDATE AdvancedSettings 
                        SET Options = @Options
                        Where Type = @Type
                    ", parameters);
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Writes Options and Enabled in a single UPDATE, so for every row of that type both change
        /// together instead of through two separate calls.
        /// </summary>
        public Task<bool> UpdateOptionsAndEnabledStatusAsync(TypeAdvancedSetting type, bool enabled, string options)
        {
            try
            {
                var parameters = new DynamicParameters();
                parameters.Add("@Type", (int)type);
                parameters.Add("@Enabled", enabled);
                parameters.Add("@Options", options);

                return _sqLiteRepository.ExecuteNonQueryBoolAsync(@"
                        UPDATE AdvancedSettings 
                        SET Options = @Options,
                        Enabled = @Enabled
                        Where Type = @Type
                    ", parameters);
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Removes the row with this Id, matched case-insensitively like the other Id-based
        /// methods.
        /// </summary>
        public Task<bool> DeleteAsync(Guid id)
        {
            try
            {
                var parameters = new DynamicParameters();
                parameters.Add("@Id", id.ToString());

                return _sqLiteRepository.ExecuteNonQueryBoolAsync(@"
                        DELETE FROM AdvancedSettings WHERE Id = @Id COLLATE NOCASE
                    ", parameters);
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Deletes every row in the table, since the statement has no WHERE clause.
        /// </summary>
        public Task<bool> RemoveAll()
        {
            try
            {
                return _sqLiteRepository.ExecuteNonQueryBoolAsync(@"
                        DELETE FROM AdvancedSettings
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
