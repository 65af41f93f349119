/*
 * Coordinates the parcel, parcel-item, change-tracking and box data controllers for parcel
 * storage. Writes store the parcel row first and then each item in order, and they can add an
 * unsynced change row that later makes the parcel show up in the not-synced queries. Reads load
 * parcels and then attach each parcel's items, and lookups by box or customer code also copy box
 * numbers onto the items. Each step is a separate awaited call. Create, update and mark methods
 * log failures and return false, GetAllChangedParcels returns null, and every other method logs
 * and rethrows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Serilog;
using LuggageBox.BasicStructure.DataAccess.Controller;
using LuggageBox.BasicStructure.Entities;
using LuggageBox.BasicStructure.Helpers;
using LuggageBox.BasicStructure.Interfaces;

namespace LuggageBox.BasicStructure.Services
{
    public class ParcelService : IParcelService
    {
        private readonly ParcelDataController _parcelDataController;
        private readonly ParcelItemDataController _parcelItemDataController;
        private readonly ChangedParcelsDataController _changedParcelsDataController;
        private readonly BoxesDataController _boxesDataController;
        
        private static ILogger Logger => Log.Logger.ForContext<ParcelService>();

        public ParcelService(
            BoxesDataController boxesDataController,
            ChangedParcelsDataController changedParcelsDataController,
            ParcelItemDataController parcelItemDataController,
            ParcelDataController parcelDataController
        )
        {
            _boxesDataController = boxesDataController;
            _changedParcelsDataController = changedParcelsDataController;
            _parcelItemDataController = parcelItemDataController;
            _parcelDataController = parcelDataController;
        }

        /// <summary>
        /// Writes only the parcel row, and ParcelItems is ignored.
        /// </summary>
        public async Task<bool> CreateParcelBase(Parcel parcel)
        {
            try
            {
                return await _parcelDataController.CreateAsync(parcel);
            }
            catch (Exception e)
            {
                Logger.Here().Error(e, e.Message);
                
                return false;
            }
        }

        public async Task<bool> CreateParcel(Parcel parcel)
        {
            try
            {
                // The parcel result is kept but does not gate the item inserts, so items are still
                // written when it is false.
                var res = await _parcelDataController.CreateAsync(parcel);

                // A null ParcelItems throws here and ends in false, even though the parcel row has
                // already been written.
                foreach (var parcelItem in parcel.ParcelItems)
                {
                    await _parcelItemDataController.CreateAsync(parcelItem);
                }

                // Only the parcel insert decides the result, and each item's own result is
                // discarded.
                return res;
            }
            catch (Exception e)
            {
                Logger.Here().Error(e, e.Message);
                
                return false;
            }
        }
        
        public async Task<bool> InsertOrUpdate(Parcel parcel, bool markAsChanged = false)
        {
            try
            {
                // The parcel is upserted first, then each item is upserted, and the change row is
                // written last, so an exception in an item write means no change row is added.
                var res = await _parcelDataController.InsertOrUpdateAsync(parcel);


                foreach (var parcelItem in parcel.ParcelItems)
                {
                    await _parcelItemDataController.InsertOrUpdateAsync(parcelItem);
                }
                
                if (markAsChanged)
                {
                    // Each call gets a fresh Id, so the upsert always adds a new change row
                    // instead of updating an earlier one. Repeated calls for one parcel pile up
                    // rows that the DISTINCT in GetAllParcelsAsync folds back into one parcel.
                    await _changedParcelsDataController.InsertOrUpdateAsync(new ChangedParcelModel
                    {
                        Id = Guid.NewGuid(),
                        ParcelId = parcel.Id,
                        IsSync = false,
                        CreatedAt = DateTime.Now,
                        UpdatedAt = DateTime.Now
                    });
                }
                
                return res;
            }
            catch (Exception e)
            {
                Logger.Here().Error(e, e.Message);
                
                return false;
            }
        }
        
        public async Task<bool> Update(Parcel parcel, bool markAsChanged = false)
        {
            try
            {
                // This follows the same order as InsertOrUpdate but calls UpdateAsync for the
                // parcel and for each item.
                var res = await _parcelDataController.UpdateAsync(parcel);


                foreach (var parcelItem in parcel.ParcelItems)
                {
                    await _parcelItemDataController.UpdateAsync(parcelItem);
                }
                
                if (markAsChanged)
                {
                    await _changedParcelsDataController.InsertOrUpdateAsync(new ChangedParcelModel
                    {
                        Id = Guid.NewGuid(),
                        ParcelId = parcel.Id,
                        IsSync = false,
                        CreatedAt = DateTime.Now,
                        UpdatedAt = DateTime.Now
                    });
                }
                
                return res;
            }
            catch (Exception e)
            {
                Logger.Here().Error(e, e.Message);
                
                return false;
            }
        }

        public async Task<IEnumerable<Parcel>> GetAllParcels()
        {
            try
            {
                var parcels = await _parcelDataController.GetAllAsync();
                
                foreach (var parcel in parcels)
                {
                    var parcelItem = await _parcelItemDataController.GetByParcelIdAsync(parcel.Id);
                    // The cast succeeds only if the controller returns an actual List<ParcelItem>.
                    // Any other sequence type throws InvalidCastException, which is rethrown,
                    // while a null result simply casts to null.
                    parcel.ParcelItems = (List<ParcelItem>) parcelItem;
                }

                // The items are set on the objects produced by the enumeration above, and the same
                // sequence is then returned.
                return parcels;
            }
            catch (Exception e)
            {
                Logger.Here().Error(e, e.Message);
                
                throw;
            }
        }
        
        public async Task<Parcel> GetParcelByBoxId(Guid boxId)
        {
            try
            {
                var parcel = await _parcelDataController.GetParcelByBoxIdAsync(boxId);
                 
                // An unknown box gives null instead of an exception.
                if (parcel == null) return null;

                var parcelItem = await _parcelItemDataController.GetByParcelIdAsync(parcel.Id);

                // A parcel with no items is returned without the box-number lookup.
                if (parcelItem == null || !parcelItem.Any()) return parcel;
                
                parcel.ParcelItems = new List<ParcelItem>();
                parcel.ParcelItems = (List<ParcelItem>) parcelItem;

                foreach (var item in parcel.ParcelItems)
                {
                    // Box number is copied onto each item for display. A missing box row gives
                    // null here and the item keeps its number.
                    var box = await _boxesDataController.GetByIdAsync(item.BoxId);

                    if (box != null) item.BoxNumber = box.Number;
                }
                
                return parcel;
            }
            catch (Exception e)
            {
                Logger.Here().Error(e, e.Message);
                
                throw;
            }
        }
        
        /// <summary>
        /// A parcel with several unsynced change rows comes back once.
        /// </summary>
        public async Task<IEnumerable<Parcel>> GetAllNotSyncParcels()
        {
            try
            {
                // This runs the same query as GetAllChangedParcels. The only difference is that
                // here a failure is rethrown, while there it becomes null.
                var parcels = await _changedParcelsDataController.GetAllParcelsAsync();

                if (parcels == null) return null;
                
                foreach (var parcel in parcels)
                {
                    var parcelItem = await _parcelItemDataController.GetByParcelIdAsync(parcel.Id);
                    parcel.ParcelItems = (List<ParcelItem>) parcelItem;
                }

                return parcels;
            }
            catch (Exception e)
            {
                Logger.Here().Error(e, e.Message);
                
                throw;
            }
        }

        public async Task<bool> DeleteParcel(Guid parcelId)
        {
            try
            {
                return await _parcelDataController.DeleteParcelByIdAsync(parcelId);
            }
            catch (Exception e)
            {
                Logger.Here().Error(e, e.Message);
                
                throw;
            }
        }
        
        public async Task<bool> DeleteNotChangedParcels()
        {
            try
            {
                return await _parcelDataController.DeleteNotChangedParcelsAsync();
            }
            catch (Exception e)
            {
                Logger.Here().Error(e, e.Message);
                
                throw;
            }
        }
        
        public async Task<bool> DeleteFinishedParcels()
        {
            try
            {
                return await _parcelDataController.DeleteFinishedParcels();
            }
            catch (Exception e)
            {
                Logger.Here().Error(e, e.Message);
                
                throw;
            }
        }
        
        public async Task<bool> DeleteSyncedParcels(IEnumerable<Parcel> parcels)
        {
            try
            {
                // Parcels are deleted one at a time and the per-parcel bool is ignored. An
                // exception stops the loop, so the parcels before it stay deleted.
                foreach (var parcel in parcels)
                {
                    await _parcelDataController.DeleteParcelByIdAsync(parcel.Id);
                }

                // True means only that no exception occurred, not that any row was removed.
                return true;
            }
            catch (Exception e)
            {
                Logger.Here().Error(e, e.Message);
                
                throw;
            }
        }

        public async Task<bool> UpdateParcelItem(ParcelItem parcelItem)
        {
            try
            {
                return await _parcelItemDataController.UpdateAsync(parcelItem);
            }
            catch (Exception e)
            {
                Logger.Here().Error(e, e.Message);
                
                return false;
            }
        }
        
        /// <summary>
        /// The caller supplies the Id, so reusing an existing change row's Id updates that row in
        /// place instead of adding a new one.
        /// </summary>
        public async Task<bool> MarkAsChangedParcel(ChangedParcelModel parcelItem)
        {
            try
            {
                return await _changedParcelsDataController.InsertOrUpdateAsync(parcelItem);
            }
            catch (Exception e)
            {
                Logger.Here().Error(e, e.Message);
                
                return false;
            }
        }


        public async Task<IEnumerable<Parcel>> GetAllChangedParcels()
        {
            try
            {
                var parcels = await _changedParcelsDataController.GetAllParcelsAsync();

                if (parcels == null) return null;
                
                foreach (var parcel in parcels)
                {
                    var parcelItem = await _parcelItemDataController.GetByParcelIdAsync(parcel.Id);
                    parcel.ParcelItems = (List<ParcelItem>) parcelItem;
                }

                return parcels;
            }
            catch (Exception e)
            {
                Logger.Here().Error(e, e.Message);
                
                // Unlike the other read methods, a failure here is logged and turned into null, so
                // callers must tell null apart from an empty result.
                return null;
            }
        }

        public async Task<ParcelItem> GetParcelItemByBoxId(Guid boxId)
        {
            try
            {
                return await _parcelItemDataController.GetByBoxId(boxId);
            }
            catch (Exception e)
            {
                Logger.Here().Error(e, e.Message);
                
                throw;
            }
        }

        public async Task<Parcel> RecognizeCustomerCode(string code)
        {
            // Get parcel
            // Check parcelitem by parcel id
            // If all items are in status ready to pickup
            // So return parcel 
            try
            {
                var parcel = await _parcelDataController.GetParcelByCustomerCodeAsync(code);

                if (parcel == null) return null;
                
                var parcelItems = await _parcelItemDataController.GetByParcelIdAsync(parcel.Id);
                
                // A parcel with no items is rejected here. Without this check, All would return
                // true for an empty list and the parcel would be returned.
                if (parcelItems == null || !parcelItems.Any()) return null;
                
                parcel.ParcelItems = new List<ParcelItem>();
                // The cast keeps the same list object, so the box numbers set through parcelItems
                // below also appear on parcel.ParcelItems.
                parcel.ParcelItems = (List<ParcelItem>) parcelItems;

                foreach (var item in parcelItems)
                {
                    var box = await _boxesDataController.GetByIdAsync(item.BoxId);

                    if (box != null) item.BoxNumber = box.Number;
                }
                
                // The parcel is returned only if every item is ReadyToPickUp. For example,
                // statuses ReadyToPickUp and ReadyToPickUp return the parcel, but ReadyToPickUp
                // plus any other status returns null after the box lookups have already run.
                return parcel.ParcelItems.All(_ => _.Status == Enums.ParcelItemStatusEnum.ReadyToPickUp)
                    ? parcel 
                    : null;
            }
            catch (Exception e)
            {
                Logger.Here().Error(e, e.Message);
                
                throw;
            }
        }
    }
}
