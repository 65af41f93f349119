/*
 * Keeps box records and their lock links in step with the lock hardware. It creates, updates and
 * reads boxes through three data controllers, opens their locks through the lock service, and
 * pushes temperature settings to the controllers. Reads join a box with its locks, each lock's
 * controller, and the open flags cached by StatusListener. Create and Update demote any stored
 * master box before saving one flagged as master. The constructor subscribes to the lock service's
 * controller-failure event, so a failed controller disables its boxes. Callers learn of changes
 * through three Action callbacks that this class raises.
 */
using LuggageBox.BasicStructure.DataAccess.Controller;
using LuggageBox.BasicStructure.Entities;
using LuggageBox.BasicStructure.Interfaces;
using LuggageBox.BasicStructure.Entities.Enums;
using Mint.Hardware.Locks;
using Mint.Hardware.Locks.FreshBox;
using Serilog;
using LuggageBox.BasicStructure.Helpers;

namespace LuggageBox.BasicStructure.Services
{
    public class BoxService : IBoxService
    {
        private readonly BoxesDataController _boxesDataController;
        private readonly LocksDataController _locksDataController;
        private readonly ILockService _lockService;
        private readonly ControllersDataController _controllersDataController;
        /// <summary>
        /// A new context logger is built from the global Serilog logger on each access, so it picks
        /// up whatever logger is configured at call time.
        /// </summary>
        private static ILogger Logger => Serilog.Log.Logger.ForContext<BoxService>();
        /// <summary>
        /// Raised with true after a bulk enable or disable pass over boxes, including a stack pass
        /// where some updates failed.
        /// </summary>
        public Action<bool> OnStructureChanged { get; set; }
        /// <summary>
        /// Invoked as (boxId, lockId, openResult) once per lock tried by BoxOpen, for failed tries
        /// as well as successful ones.
        /// </summary>
        public Action<Guid, Guid, bool> OnLockOpen { get; set; }
        /// <summary>
        /// Invoked as (boxId, message) when a controller failure moves a box from enabled to
        /// disabled.
        /// </summary>
        public Action<Guid, string> OnBoxWorkingStatusChanged { get; set; }

        public BoxService(ILockService lockService, BoxesDataController boxesDataController, LocksDataController locksDataController, ControllersDataController controllersDataController)
        {
            _lockService = lockService;
            _boxesDataController = boxesDataController;
            _locksDataController = locksDataController;
            _controllersDataController = controllersDataController;
            // The returned task is discarded, so the handler does not wait for it.
            // SetBoxesDisabledByControllerId catches and logs its own errors.
            _lockService.OnControllerNotWorks += controllerId => _ = SetBoxesDisabledByControllerId(controllerId);
        }

        /// <summary>
        /// Returns false for a null box. Otherwise it returns the result of the store's create
        /// call, and lock links are written only when that create succeeded.
        /// </summary>
        public async Task<bool> Create(Box box)
        {
            if (box == null) return false;
            // When the new box is master, each stored master is demoted and saved first, so the
            // store holds one master once the new box is written.
            if (box.IsMaster)
            {
                var boxList = await _boxesDataController.GetAllAsync();
                foreach (var _box in boxList)
                {
                    if (_box.IsMaster)
                    {
                        _box.IsMaster = false;
                        await _boxesDataController.UpdateAsync(_box);
                    }
                }
            }
            // The id must be set before CreateAsync, because the lock links below use the same
            // box.Id. For example, a box with two locks causes two AddBoxToLock calls with that
            // id.
            if (box.Id == Guid.Empty) box.Id = Guid.NewGuid();

            var res = await _boxesDataController.CreateAsync(box);

            if (res && box.Locks != null && box.Locks.Count > 0) 
            {
                foreach (var _lock in box.Locks) 
                {
                    await _locksDataController.AddBoxToLock(_lock.Id, box.Id);
                }
            }

            return res;
        }
        public async Task<bool> Delete(Guid boxId)
        {
            return await _boxesDataController.DeleteAsync(boxId);
        }

        /// <summary>
        /// Unlike Create, this has no null guard, so box must not be null.
        /// </summary>
        public async Task<bool> Update(Box box)
        {
            // If the stored copy of this same box is already master, it is demoted here too. The
            // UpdateAsync call below then writes it back with IsMaster true.
            if (box.IsMaster)
            {
                var boxList = await _boxesDataController.GetAllAsync();
                foreach (var _box in boxList)
                {
                    if (_box.IsMaster)
                    {
                        _box.IsMaster = false;
                        await _boxesDataController.UpdateAsync(_box);
                    }
                }
            }

            var res = await _boxesDataController.UpdateAsync(box);
            // A compartment that was not written keeps its lock links.
            if (!res) return false;

            // Existing links are cleared and then read back. Links from box.Locks are added only
            // when the read returns none, so a box with no Locks ends up with whatever links
            // remain.
            await _locksDataController.ClearLocksForBox(box.Id);
            var locks = await _locksDataController.GetByBoxIdAsync(box.Id);
            if (locks.Count() == 0 && box.Locks != null && box.Locks.Count > 0)
            {
                foreach (var _lock in box.Locks)
                {
                    await _locksDataController.AddBoxToLock(_lock.Id, box.Id);
                }
            }

            return true;
        }

        /// <summary>
        /// The caller's object is changed before it is saved, so it shows the new status even if
        /// the update returns false.
        /// </summary>
        public async Task<bool> UpdateStatus(BoxBase box, BoxStatus boxStatus)
        {
            box.Status = boxStatus;
            return await _boxesDataController.UpdateAsync(box);
        }
        /// <summary>
        /// Updates the status by id without loading the box first. The controller reports whether
        /// the write worked.
        /// </summary>
        public async Task<bool> UpdateStatus(Guid boxId, BoxStatus boxStatus)
        {
            return await _boxesDataController.UpdateAsync(boxId, boxStatus);
        }
        public async Task<IEnumerable<BoxBaseExt>> GetAllEnabledAsync()
        {
            return await _boxesDataController.GetAllEnabledAsync();
        }
        public async Task<IEnumerable<BoxBase>> GetAll()
        {
            return await _boxesDataController.GetAllAsync();
        }
        public async Task<IEnumerable<BoxBase>> GetAllWithoutMaster()
        {
            return await _boxesDataController.GetAllWithoutMasterAsync();
        }
        /// <summary>
        /// Asks only the first stored controller for its opened locks. LINQ First throws if no
        /// controllers are stored. A missing communicator or a null result gives 0.
        /// </summary>
        public async Task<int> GetAllOpen()
        {
            var controllers = await _controllersDataController.GetAllAsync();
            Controller controller = controllers.First();
            var hardwareCom = Communicator.GetLocksCommunicator(controller.PortName, controller.SlaveId, controller.FirmwareVersion, controller.CommunicationProtocol);
            if (hardwareCom == null)
            {
                Logger.Here().Information($"BasicStructure BoxService GetAllOpen hardwareCOM == null");
                return 0;
            }
            var result = hardwareCom.GetOpenedLocks();
            return result?.Count ?? 0;
        }
        /// <summary>
        /// An empty id or an unknown box gives null. Errors are logged and rethrown.
        /// </summary>
        public async Task<Box> GetById(Guid boxId)
        {
            try
            {
                if (boxId == Guid.Empty) return null;
                var box = await _boxesDataController.GetByIdAsync(boxId);
                if (box == null) return null;
                var locksRes = await _locksDataController.GetByBoxIdAsync(boxId);
                var controllerList = await _controllersDataController.GetAllAsync();
                var locks = new List<LockExt>();
                foreach (var item in locksRes)
                {
                    LockExt lockItem = new LockExt(item);
                    // The controller is matched by ControllerId, and its port and slave id select
                    // the cached status list.
                    lockItem.Controller = controllerList.FirstOrDefault(c => c.Id == item.ControllerId);
                    var locksStatuses = StatusListener.Instance.GetControllerLocksStatus(lockItem.Controller.PortName, Convert.ToByte(lockItem.Controller.SlaveId));
                    // HardwareId counts from 1 and the list from 0. HardwareId 3 reads index 2,
                    // but only when the list has more than 2 entries. Otherwise IsLockOpen keeps
                    // the value LockExt gave it.
                    if (locksStatuses != null && locksStatuses.Count() > 0 && lockItem.HardwareId - 1 < locksStatuses.Count())
                    {
                        lockItem.IsLockOpen = locksStatuses[lockItem.HardwareId - 1];
                    }
                    locks.Add(lockItem);
                }
                return new Box(box, locks);
            } catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }
        /// <summary>
        /// Builds the same box-with-locks view as GetById, keyed by box number. It has no empty
        /// check and returns null when no box has that number.
        /// </summary>
        public async Task<Box> GetByNumber(int boxNumber)
        {
            try
            {
                var box = await _boxesDataController.GetByNumberAsync(boxNumber);
                if (box == null) return null;
                var locksRes = await _locksDataController.GetByBoxIdAsync(box.Id);
                var controllerList = await _controllersDataController.GetAllAsync();
                var locks = new List<LockExt>();
                foreach (var item in locksRes)
                {
                    LockExt lockItem = new LockExt(item);
                    lockItem.Controller = controllerList.FirstOrDefault(c => c.Id == item.ControllerId);
                    var locksStatuses = StatusListener.Instance.GetControllerLocksStatus(lockItem.Controller.PortName, Convert.ToByte(lockItem.Controller.SlaveId));
                    if (locksStatuses != null && locksStatuses.Count() > 0 && lockItem.HardwareId - 1 < locksStatuses.Count())
                    {
                        lockItem.IsLockOpen = locksStatuses[lockItem.HardwareId - 1];
                    }
                    locks.Add(lockItem);
                }
                return new Box(box, locks);
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }
        /// <summary>
        /// Opens the box's locks one at a time, passing 3 to OpenAsync. The first failed lock
        /// returns false, and the locks after it are not tried. A box with no locks returns true.
        /// </summary>
        public async Task<bool> BoxOpen(Guid boxId)
        {
            try
            {
                if (boxId == Guid.Empty) return false;
                Logger.Here().Information("Box Service Box Found");
                var locks = await _locksDataController.GetByBoxIdAsync(boxId);
                foreach (var lockItem in locks)
                {
                    var res = await _lockService.OpenAsync(lockItem, 3);
                    OnLockOpen?.Invoke(boxId, lockItem.Id, res);
                    Logger.Here().Information($"BoxService OpenAsync res = {res}");
                    if (!res) return false;
                }
                return true;
            } catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Loads the box, sets its Disable flag and saves it. Any exception, including one from a
        /// missing box, is logged and reported as false instead of rethrown.
        /// </summary>
        public async Task<bool> SetDisable(Guid boxId, bool isDisable = true)
        {
            try
            {
                if (boxId == Guid.Empty) return false;

                var box = await _boxesDataController.GetByIdAsync(boxId);

                box.Disable = isDisable;

                return await _boxesDataController.UpdateAsync(box);
            } catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                return false;
            }
        }
        /// <summary>
        /// The box record is saved before the hardware is touched, and the return value is the save
        /// result.
        /// </summary>
        public async Task<bool> SetDesireTemperature(Guid boxId, float? desireTemperature)
        {
            try
            {
                if (boxId == Guid.Empty) return false;

                var box = await _boxesDataController.GetByIdAsync(boxId);
                if (box == null) return false;

                var locks = (await _locksDataController.GetByBoxIdAsync(boxId)).ToList();
                box.DesireTemperature = desireTemperature;
                var res = await _boxesDataController.UpdateAsync(box);

                // With no linked locks, only the stored value changes.
                if (locks.Count <= 0)
                    return res;

                // Only the first lock's controller receives the setpoint. A cleared (null)
                // temperature is sent as 100f. If the hardware call throws, the catch below
                // returns false even though the record was already saved.
                if (!box.DesireTemperature.HasValue)
                    await SetDesireTemperatureAsync(locks.FirstOrDefault(), 100f);
                else
                    await SetDesireTemperatureAsync(locks.FirstOrDefault(), (float)box.DesireTemperature);

                return res;
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Looks up the lock's controller and sends the setpoint for its HardwareId. A null lock or
        /// an unknown controller gives false, and errors are logged and rethrown.
        /// </summary>
        public async Task<bool> SetDesireTemperatureAsync(Lock _lock, float desireTemperatureLock)
        {
            try
            {
                if (_lock == null)
                    return false;
                var controller = await _controllersDataController.GetById(_lock.ControllerId);
                if (controller == null)
                    return false;
                // A direct cast, so a communicator that is not an IFreshBoxCommunicator throws
                // here and ends up in the catch.
                var freshBoxCommunicator = (IFreshBoxCommunicator)Communicator.GetLocksCommunicator(controller.PortName, controller.SlaveId, controller.FirmwareVersion, controller.CommunicationProtocol);
                freshBoxCommunicator.SetDesiredTemperature(_lock.HardwareId, desireTemperatureLock);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Loads, edits and saves OpenTime with the same error handling as SetDisable. A null
        /// openTime is stored as null.
        /// </summary>
        public async Task<bool> SetOpenTimeBox(Guid boxId, int? openTime)
        {
            try
            {
                if (boxId == Guid.Empty)
                    return false;
                var box = await _boxesDataController.GetByIdAsync(boxId);
                box.OpenTime = openTime;
                return await _boxesDataController.UpdateAsync(box);
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Only enabled boxes are changed. All the updates are started together and then awaited,
        /// and their individual false results are ignored. The method returns true unless one of
        /// them throws.
        /// </summary>
        public async Task<bool> SetOpenTimeForAllBoxes(int? openTime)
        {
            try
            {
                var boxes = await _boxesDataController.GetAllEnabledAsync();
                var tasks = new List<Task<bool>>();
                foreach (var box in boxes)
                {
                    box.OpenTime = openTime;
                    tasks.Add(_boxesDataController.UpdateAsync(box));
                }
                await Task.WhenAll(tasks);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Handles the lock service's controller-failure event. It walks the controller's locks, so
        /// a box with two locks on that controller is loaded and saved twice.
        /// </summary>
        private async Task SetBoxesDisabledByControllerId(Guid controllerId)
        {
            try
            {
                Logger.Here().Information($"SetBoxesDisabledByControllerId {controllerId}");

                var locks = await _locksDataController.GetByControllerId(controllerId);
                Logger.Here().Information($"SetBoxesDisabledByControllerId Locks count: {locks.Count()}");

                foreach (var _lock in locks)
                {
                    if (_lock.BoxId != Guid.Empty)
                    {
                        var box = await _boxesDataController.GetByIdAsync(_lock.BoxId);
                        // The callback fires only while the stored box is still enabled. A second
                        // lock of the same box therefore sees Disable already true and raises
                        // nothing.
                        if (!box.Disable)
                        {
                            OnBoxWorkingStatusChanged?.Invoke(box.Id, $"Lost connection with controller. Controller id: {controllerId}");
                        }
                        box.Disable = true;

                        await _boxesDataController.UpdateAsync(box);
                    }
                    else
                    {
                        Logger.Here().Information($"BasicStructure BoxService SetBoxesDisabledByControllerId lock.BoxId is empty lockId: {_lock.Id}");
                    }
                }

                // Raised after the loop. An exception partway through skips the remaining locks
                // and this event, and is only logged.
                OnStructureChanged?.Invoke(true);
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
            }
        }
        /// <summary>
        /// Reverses a controller-failure pass: each box reached through the controller's locks is
        /// saved as enabled. No per-box callback is raised. Errors are logged, not rethrown.
        /// </summary>
        public async Task SetBoxesEnabledByControllerId(Guid controllerId)
        {
            try
            {
                Logger.Here().Information($"SetBoxesEnabledByControllerId {controllerId}");

                var locks = await _locksDataController.GetByControllerId(controllerId);
                Logger.Here().Information($"SetBoxesEnabledByControllerId Locks count: {locks.Count()}");

                foreach (var _lock in locks)
                {
                    if (_lock.BoxId != Guid.Empty)
                    {
                        var box = await _boxesDataController.GetByIdAsync(_lock.BoxId);
                        box.Disable = false;

                        await _boxesDataController.UpdateAsync(box);
                    }
                    else
                    {
                        Logger.Here().Information($"BasicStructure BoxService SetBoxesEnabledByControllerId lock.BoxId is empty lockId: {_lock.Id}");
                    }
                }

                OnStructureChanged?.Invoke(true);
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
            }
        }
        /// <summary>
        /// Same pass as SetBoxesEnabledByControllerId, but over the locks of every controller.
        /// Boxes with no lock links are not reached.
        /// </summary>
        public async Task SetEnabledAllBoxes()
        {
            try
            {
                var locks = await _locksDataController.GetAllAsync();
                Logger.Here().Information($"SetEnabledAllBoxes Locks count: {locks.Count()}");

                foreach (var _lock in locks)
                {
                    if (_lock.BoxId != Guid.Empty)
                    {
                        var box = await _boxesDataController.GetByIdAsync(_lock.BoxId);
                        box.Disable = false;

                        await _boxesDataController.UpdateAsync(box);
                    }
                    else
                    {
                        Logger.Here().Information($"BasicStructure BoxService SetEnabledAllBoxes is empty lockId: {_lock.Id}");
                    }
                }

                OnStructureChanged?.Invoke(true);
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
            }
        }
        /// <summary>
        /// An empty stack returns false with no event. A failed box makes the result false but does
        /// not stop the loop, and OnStructureChanged is still raised afterward.
        /// </summary>
        public async Task<bool> SetDisabledBoxesInStack(Guid stackId, bool isDisable = true)
        {
            try
            {
                var boxes = await _boxesDataController.GetByStackIdAsync(stackId);
                if (!boxes.Any())
                    return false;

                bool res = true;
                foreach (var box in boxes)
                {
                    var complete = await _boxesDataController.SetDisableAsync(box.Id, isDisable);
                    if (!complete) res = false;
                }

                OnStructureChanged?.Invoke(true);
                return res;
            } catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                return false;
            }
        }
    }
}
