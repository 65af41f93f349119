/*
 * Passes create, upsert, read and delete requests for Reason records straight through to
 * ReasonDataController, logging any exception through Serilog. The two write methods turn a
 * failure into false, while the read and delete methods log and rethrow, so callers of those see
 * the original exception.
 */
using LuggageBox.BasicStructure.DataAccess.Controller;
using LuggageBox.BasicStructure.Entities;
using LuggageBox.BasicStructure.Enums;
using LuggageBox.BasicStructure.Helpers;
using LuggageBox.BasicStructure.Interfaces;

using Serilog;

namespace LuggageBox.BasicStructure.Services;

public class ReasonService : IReasonService
{
    private readonly ReasonDataController _reasonDataController;
    /// <summary>
    /// Built anew from the global Serilog logger on each access, tagged with ReasonService as its
    /// source context.
    /// </summary>
    private static ILogger Logger => Serilog.Log.Logger.ForContext<ReasonService>();

    public ReasonService(ReasonDataController reasonDataController)
    {
        _reasonDataController = reasonDataController;
    }

    /// <summary>
    /// Returns the data controller's result; any exception is logged and reported as false, so a
    /// failed insert and an error look the same to the caller.
    /// </summary>
    public async Task<bool> CreateReason(Reason reason)
    {
        try
        {
            return await _reasonDataController.CreateAsync(reason);
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            return false;
        }
    }

    /// <summary>
    /// Same error handling as CreateReason: the exception is logged and false is returned instead
    /// of rethrowing.
    /// </summary>
    public async Task<bool> InsertOrUpdate(Reason reason)
    {
        try
        {
            return await _reasonDataController.InsertOrUpdateAsync(reason);
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            return false;
        }
    }

    /// <summary>
    /// Errors are logged and rethrown here, so a null or empty result means the data controller
    /// returned no records, not that the query failed.
    /// </summary>
    public async Task<IEnumerable<Reason>?> GetAll()
    {
        try
        {
            return await _reasonDataController.GetAllAsync();
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }

    /// <summary>
    /// Only reasons of the given type come back; errors are logged and rethrown.
    /// </summary>
    public async Task<IEnumerable<Reason>?> GetAllByType(ReasonType reasonType)
    {
        try
        {
            return await _reasonDataController.GetAllByTypeAsync(reasonType);
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }

    /// <summary>
    /// Null is passed through when no reason has this id; exceptions are logged and rethrown.
    /// </summary>
    public async Task<Reason?> GetById(Guid reasonId)
    {
        try
        {
            return await _reasonDataController.GetByIdAsync(reasonId);
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }

    /// <summary>
    /// The boolean comes straight from the data controller; exceptions are logged and rethrown, not
    /// turned into false.
    /// </summary>
    public async Task<bool> DeleteReason(Guid reasonId)
    {
        try
        {
            return await _reasonDataController.DeleteById(reasonId);
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }

    /// <summary>
    /// Removes every Reason record in one call; exceptions are logged and rethrown.
    /// </summary>
    public async Task<bool> DeleteAllReasons()
    {
        try
        {
            return await _reasonDataController.DeleteAll();
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }
}
