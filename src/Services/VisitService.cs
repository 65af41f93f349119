/*
 * Implements IVisitService by forwarding each call to VisitDataController and awaiting the result.
 * Because the await happens here, exceptions raised while the SQL runs are caught here too. Any
 * failure is logged and turned into a fallback value: false for create and delete, null for the
 * two queries. Callers never see an exception from these methods, so they must check those
 * fallback values.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LuggageBox.BasicStructure.DataAccess.Controller;
using LuggageBox.BasicStructure.Entities;
using LuggageBox.BasicStructure.Enums;
using LuggageBox.BasicStructure.Helpers;
using LuggageBox.BasicStructure.Interfaces;
using Serilog;

namespace LuggageBox.BasicStructure.Services;

public class VisitService: IVisitService
{
    private readonly VisitDataController _visitDataController;

    /// <summary>
    /// Log entries from this class carry ParcelService as their source context.
    /// </summary>
    private static ILogger Logger => Log.Logger.ForContext<ParcelService>();

    public VisitService(VisitDataController visitDataController)
    {
        _visitDataController = visitDataController;
    }

    public async Task<bool> Create(VisitModel model)
    {
        try
        {
            // Awaiting inside the try is what lets execution failures reach the catch; returning
            // the task directly would let them escape.
            return await _visitDataController.Create(model);
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            return false;
        }
    }

    public async Task<IEnumerable<VisitModel>> GetAll()
    {
        try
        {
            return await _visitDataController.GetAll();
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            // Failure yields null rather than an empty sequence, so callers must test for null
            // before enumerating.
            return null;
        }
    }
    
    public async Task<IEnumerable<VisitModel>> GetAllByPage(VisitPageEnum page)
    {
        try
        {
            return await _visitDataController.GetAllByPage(page);
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            // Same null fallback as GetAll when the page query fails.
            return null;
        }
    }

    public async Task<bool> DeleteById(int recordId)
    {
        try
        {
            return await _visitDataController.DeleteById(recordId);
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            // A false result here can mean an error occurred or whatever false the repository
            // reports for the delete.
            return false;
        }
    }

    public async Task<bool> DeleteAll()
    {
        try
        {
            return await _visitDataController.DeleteAll();
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            return false;
        }
    }
}
