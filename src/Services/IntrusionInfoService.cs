/*
 * Thin service over IntrusionInfoDataController for intrusion records, forwarding creates, reads,
 * updates and deletes. Its only checks are a null check on create and an empty-id check on lookup.
 * GetById and GetAllNotNotifiedServer log exceptions and rethrow them, while the other methods let
 * exceptions propagate without logging. GetAllNotNotifiedServer and UpdateNotifiedServer let a
 * caller list the records whose notified flag is unset and then set that flag per id.
 */
using LuggageBox.BasicStructure.DataAccess.Controller;
using LuggageBox.BasicStructure.Entities;
using LuggageBox.BasicStructure.Helpers;
using LuggageBox.BasicStructure.Interfaces;
using Serilog;

namespace LuggageBox.BasicStructure.Services;
public class IntrusionInfoService : IIntrusionInfoService
{
    #region fields
    
    private readonly IntrusionInfoDataController _intrusionInfoData;
    private static ILogger Logger => Log.Logger.ForContext<IntrusionInfoService>();
    
    #endregion
    
    public IntrusionInfoService(IntrusionInfoDataController intrusionInfoData)
    {
        _intrusionInfoData = intrusionInfoData;
    }

    /// <summary>
    /// A null model returns false without reaching the data layer.
    /// </summary>
    public async Task<bool> Create(IntrusionInfo model)
    {
        if (model == null) return false;
        
        return await _intrusionInfoData.CreateAsync(model);
    }

    public async Task<IEnumerable<IntrusionInfo>> GetAll()
    {
        return await _intrusionInfoData.GetAllAsync();
    }

    public async Task<IntrusionInfo> GetById(Guid id)
    {
        try
        {
            // An empty Guid returns null without a query.
            if (id == Guid.Empty) return null;
            return await _intrusionInfoData.GetByIdAsync(id);
        }
        catch (Exception ex)
        {
            Logger.Here().Error(ex, ex.Message);
            throw;
        }
    }
    
    public async Task<IEnumerable<IntrusionInfo>> GetAllNotNotifiedServer()
    {
        try
        {
            return await _intrusionInfoData.GetAllNotNotifiedServerAsync();
        }
        catch (Exception ex)
        {
            Logger.Here().Error(ex, ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Update, UpdateStatus, UpdateNotifiedServer and Delete pass their arguments through
    /// unchecked, so an empty id or a null model reaches the data layer as it is.
    /// </summary>
    public async Task<bool> Update(IntrusionInfo model)
    {
        return await _intrusionInfoData.UpdateAsync(model);
    }
    
    public async Task<bool> UpdateStatus(Guid id, bool canceled)
    {
        return await _intrusionInfoData.UpdateStatusAsync(id, canceled);
    }
    public async Task<bool> UpdateNotifiedServer(Guid id, bool notified)
    {
        return await _intrusionInfoData.UpdateNotifiedServerAsync(id, notified);
    }

    public async Task<bool> Delete(Guid id)
    {
        return await _intrusionInfoData.DeleteAsync(id);
    }
}
