/*
 * Runs the SQL statements for the Visits table: each method builds Dapper parameters where needed
 * and hands the statement to the injected SQLite repository, which runs it asynchronously. The
 * repository's task is returned without being awaited. The catch blocks therefore only see
 * exceptions thrown before that task is returned; errors during execution surface when the caller
 * awaits. Page values are written and matched as enum name text, so inserts and page queries stay
 * consistent.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Threading.Tasks;
using Dapper;
using LuggageBox.BasicStructure.Entities;
using LuggageBox.BasicStructure.Enums;
using LuggageBox.BasicStructure.Helpers;
using Serilog;

namespace LuggageBox.BasicStructure.DataAccess.Controller;

public class VisitDataController
{
    private readonly ISqLiteRepository _sqLiteRepository;
    
    private static ILogger Logger => Log.Logger.ForContext<VisitDataController>();

    public VisitDataController(ISqLiteRepository sqLiteRepository)
    {
        _sqLiteRepository = sqLiteRepository;
    }
    
    public Task<bool> Create(VisitModel model)
    {
        try
        {
            var parameters = new DynamicParameters();

            // The enum is stored by its name text, so GetAllByPage must use the same ToString form
            // or no rows will match.
            parameters.Add("@Page", model.Page.ToString());
            parameters.Add("@Code", model.Code);
            parameters.Add("@Description", model.Description);
            // Passed as is, so the provider stores it as culture-independent text.
            parameters.Add("@CreateAt", model.CreateAt);
            parameters.Add("@User", model.User);
            
            var sql = $@"
                    INSERT INTO [Visits] 
                        ([Page], [Code], [Description], [CreateAt], [User]) 
                    VALUES 
                        (@Page, @Code, @Description, @CreateAt, @User)
                ";

            // The repository decides what the returned bool means for this insert; this method
            // passes its task back unchanged.
            return _sqLiteRepository.ExecuteNonQueryBoolAsync(sql, parameters);
        }
        catch (Exception e)
        {
            // Logs and rethrows so the calling layer decides what value to fall back on.
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }
    
    public Task<IEnumerable<VisitModel>> GetAll()
    {
        try
        {
            var sql = $@"
                    SELECT * FROM [Visits]
                ";

            // The whole table is returned with no filter or ordering.
            return _sqLiteRepository.GetManyAsync<VisitModel>(sql);
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }
    
    public Task<IEnumerable<VisitModel>> GetAllByPage(VisitPageEnum page)
    {
        try
        {
            var parameters = new DynamicParameters();

            // Matches the text written by Create, which uses the same enum ToString call.
            parameters.Add("@Page", page.ToString());
            
            var sql = $@"
                    SELECT * FROM [Visits]
                    WHERE [Page] = @Page
                ";

            return _sqLiteRepository.GetManyAsync<VisitModel>(sql, parameters);
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }
    
    public Task<bool> DeleteById(int recordId)
    {
        try
        {
            var parameters = new DynamicParameters();

            // The id is sent as its decimal string, so 42 is bound as "42".
            parameters.Add("@Id", recordId.ToString());
            
            var sql = $@"
                    DELETE FROM [Visits] 
                    WHERE [Id] = @Id
                ";

            return _sqLiteRepository.ExecuteNonQueryBoolAsync(sql, parameters);
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }
    
    public Task<bool> DeleteAll()
    {
        try
        {
            // No WHERE clause, so every visit row is removed in one statement.
            var sql = $@"
                    DELETE FROM [Visits] 
                ";
            
            return _sqLiteRepository.ExecuteNonQueryBoolAsync(sql);
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }
}
