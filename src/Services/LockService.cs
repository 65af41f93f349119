/*
 * Opens luggage-box cell locks through hardware lock communicators and sets up the background
 * listener that polls lock status, reading lock and controller records from two data controllers.
 * Each lock record points to a controller, and that controller's port, slave id, firmware version
 * and protocol select the communicator used to reach the lock. Opening a lock pauses the shared
 * StatusListener singleton and restarts it in a finally block. LockStatusListenerStart rebuilds
 * the listener's controller set, probes each controller that has locks, and reports the result
 * through OnControllerWorks or OnControllerNotWorks. The query methods pair lock records with
 * their controller as LockExt.
 */
using LuggageBox.BasicStructure.DataAccess.Controller;
using LuggageBox.BasicStructure.Entities;
using LuggageBox.BasicStructure.Helpers;
using LuggageBox.BasicStructure.Interfaces;

using Mint.Hardware.Locks;

using Serilog;

namespace LuggageBox.BasicStructure.Services
{
    public class LockService : ILockService
    {
        private readonly ControllersDataController _controllersDataController;
        private readonly LocksDataController _locksDataController;

        /// <summary>
        /// Each access builds a contextual logger from the current global Serilog logger, so a
        /// logger configured after construction is still used.
        /// </summary>
        private static ILogger Logger => Serilog.Log.Logger.ForContext<LockService>();

        /// <summary>
        /// Raised only by LockStatusListenerStart, with the controller's Id, when a controller
        /// fails all connection probes; the failure is also written back to the controller record.
        /// </summary>
        public Action<Guid>? OnControllerNotWorks { get; set; }
        /// <summary>
        /// Raised only by LockStatusListenerStart, with the controller's Id, after a controller
        /// answers a probe and is added to the status listener.
        /// </summary>
        public Action<Guid>? OnControllerWorks { get; set; }

        public LockService(LocksDataController locksDataController, ControllersDataController controllersDataController)
        {
            _locksDataController = locksDataController;
            _controllersDataController = controllersDataController;
        }

        /// <summary>
        /// Looks the lock up by id and delegates to OpenAsync; an unknown id gives false, while a
        /// database or hardware exception is logged and rethrown rather than turned into false.
        /// </summary>
        public async Task<bool> Open(Guid lockId, int numberAttempts = 3)
        {
            try
            {
                var _lock = await _locksDataController.GetByIdAsync(lockId);
                if (_lock == null) return false;
                return await OpenAsync(_lock, numberAttempts);
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Sends an open command and then reads the lock state, retrying until the lock reports
        /// open. Because the loop is do-while, at least one attempt is always made: numberAttempts
        /// 0 or negative still gives one try, and the default 3 gives up to three tries with a 500
        /// ms pause after each failed one. Exceptions are logged and rethrown, but the status
        /// listener is restarted in every case.
        /// </summary>
        public async Task<bool> OpenAsync(Entities.Lock _lock, int numberAttempts = 3)
        {
            try
            {
                /*Остановка слушателя при открытии ячейки.
                При остановленном слушателе, нет проблемы с циклонами*/
                StatusListener.Instance.StopListener();
                // The listener is already stopped here, so this early return still reaches the
                // finally block that restarts it.
                if (_lock == null) return false;
                var controller = await _controllersDataController.GetById(_lock.ControllerId);
                if (controller == null) return false;
                // A firmware version of zero or below is replaced by 2 before the communicator is
                // chosen; the change is made only on the loaded object and is not saved.
                if (controller.FirmwareVersion <= 0)
                    controller.FirmwareVersion = 2;

                var locksCommunicator = Communicator.GetLocksCommunicator(controller.PortName, controller.SlaveId, controller.FirmwareVersion, controller.CommunicationProtocol);
                if (locksCommunicator == null)
                {
                    Logger.Here().Information($"BasicStructure LockService OpenAsync locksCommunicator == null");
                    return false;
                }

                do
                {
                    // The open command's own result is only logged; success is decided by the
                    // IsLockOpened read that follows.
                    var res = locksCommunicator.OpenLock(_lock.HardwareId);
                    Logger.Here().Information($"LockService OpenAsync res = {res}");

                    if (locksCommunicator.IsLockOpened(_lock.HardwareId))
                    {
                        Logger.Here().Information("LockService OpenAsync isLockOpened true");
                        return true;
                    }

                    numberAttempts--;
                    Thread.Sleep(500);
                } while (numberAttempts > 0);

                return false;
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
            finally
            {
                /*Запуск слушателя после открытия ячейки*/
                StatusListener.Instance.StartListener();
            }
        }

        /// <summary>
        /// Returns every lock record, or null when the query throws, so callers must tell an error
        /// apart from an empty list.
        /// </summary>
        public async Task<IEnumerable<Entities.Lock>?> GetLockList()
        {
            try
            {
                return await _locksDataController.GetAllAsync();
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Builds a LockExt for each unused lock by loading its controller one by one; a lock whose
        /// controller is missing is still returned, with Controller set to null.
        /// </summary>
        public async Task<IEnumerable<LockExt>?> GetNotUsedLockList()
        {
            try
            {
                var lockListRes = await _locksDataController.GetAllNotUsedAsync();
                var lockList = new List<LockExt>();
                foreach (var _lock in lockListRes)
                {
                    var controllerRes = await _controllersDataController.GetById(_lock.ControllerId);
                    var lockExt = new LockExt
                    {
                        Id = _lock.Id,
                        BoxId = _lock.BoxId,
                        Disable = _lock.Disable,
                        HardwareId = _lock.HardwareId,
                        Controller = controllerRes,
                        ControllerId = _lock.ControllerId
                    };

                    lockList.Add(lockExt);
                }
                return lockList;
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Запустить слушатель статусов замков ячеек
        /// </summary>
        /// <returns></returns>
        public async Task<bool> LockStatusListenerStart()
        {
            try
            {
                // Stops the listener and clears its controllers first, so the set is rebuilt from
                // the database on every call instead of being added to the previous one.
                Logger.Here().Information("BasicStructure LockService LockStatusListenerStart: start");

                StatusListener.Instance.StopListener();
                StatusListener.Instance.ClearListeningControllers();

                /*Обход всех замков и добавление идентификаторов
                 контроллеров в слушатель для блокировки записи*/
                var lockListRes = await _locksDataController.GetAllAsync();
                var lockList = new List<LockExt>();
                foreach (var _lock in lockListRes)
                {
                    var controllerRes = await _controllersDataController.GetById(_lock.ControllerId);
                    var lockExt = new LockExt
                    {
                        Id = _lock.Id,
                        BoxId = _lock.BoxId,
                        Disable = _lock.Disable,
                        HardwareId = _lock.HardwareId,
                        Controller = controllerRes,
                        ControllerId = _lock.ControllerId
                    };

                    lockList.Add(lockExt);
                }

                // Controllers with no locks are passed over and are neither probed nor reported
                // through either event.
                var controllerList = await _controllersDataController.GetAllAsync();
                bool isFreshBox = false;
                foreach (var _controller in controllerList)
                {
                    if (_controller.FirmwareVersion <= 0)
                        _controller.FirmwareVersion = 2;
                    // Filters by ControllerId from the list built above; the resulting sequence is
                    // what the status and temperature listeners receive for this controller.
                    var locks = lockList.Where(l => l.ControllerId == _controller.Id);
                    if (locks != null && locks.Count() > 0)
                    {
                        var locksCommunicator = Communicator.GetLocksCommunicator(_controller.PortName, _controller.SlaveId, _controller.FirmwareVersion, _controller.CommunicationProtocol);
                        if (locksCommunicator == null)
                            Logger.Here().Information("BasicStructure LockService LockStatusListenerStart LocksCommunicator = null");

                        // A controller already stored as not working is skipped before any probe,
                        // so it stays out of the listener and raises no event until its stored
                        // flag changes.
                        if (!_controller.IsWorking)
                        {
                            Logger.Here().Warning($"Controller Id:{_controller.Id} SlaveId:{_controller.SlaveId} is not working");
                            continue;
                        }

                        /*Проверка соединения с контроллером*/
                        _controller.IsWorking = false;
                        // All five reads are made even after one succeeds; a single successful
                        // ReadSlaveId marks the controller as working, and a null communicator
                        // counts as failure on every read.
                        for (var i = 0; i < 5; i++)
                        {
                            if (locksCommunicator?.ReadSlaveId() ?? false)
                                _controller.IsWorking = true;
                        }

                        var logMessage = $"BasicStructure LockService LockStatusListenerStart. Controller data: \r\n " +
                                                 $"IsWorking = {_controller.IsWorking},\r\n " +
                                                 $"Port = {_controller.PortName},\r\n " +
                                                 $"SlaveId = {_controller.SlaveId},\r\n " +
                                                 $"FirmwareVersion = {_controller.FirmwareVersion},\r\n " +
                                                 $"HardwareVersion = {_controller.HardwareVersion},\r\n " +
                                                 $"SerialNumber = {_controller.SerialNumber}. \r\n";

                        if (_controller.IsWorking)
                        {
                            Logger.Here().Information(logMessage);
                            StatusListener.Instance.AddControllerToListening(
                                                         _controller.PortName,
                                                         _controller.SlaveId,
                                                         _controller.FirmwareVersion,
                                                         _controller.CommunicationProtocol,
                                                         locks);
                            if (OnControllerWorks == null)
                                Logger.Here().Information("Warning, OnControllerWorks Action is null");

                            OnControllerWorks?.Invoke(_controller.Id);
                        }
                        else
                        {
                            Logger.Here().Warning(logMessage);

                            /*Выставление статуса контроллеру, что он не работает*/
                            _controllersDataController.SetIsWorkingStatusById(_controller.Id, _controller.IsWorking);

                            if (OnControllerNotWorks == null)
                                Logger.Here().Information("OnControllerNotWorks is null");

                            OnControllerNotWorks?.Invoke(_controller.Id);
                        }

                        // The device type is taken by casting the firmware version number. This
                        // check runs for working and failed controllers alike, so a matching
                        // controller joins the temperature listener either way.
                        var infoModel = new Mint.Hardware.Devices.Entities.InfoModel { Type = (Mint.Hardware.Devices.Entities.DeviceType)_controller.FirmwareVersion };

                        if (Mint.Hardware.Locks.Helpers.DeviceTypeHelper.IsFreshBox(infoModel))
                        {
                            Mint.Hardware.Locks.FreshBox.FreshBoxTemperatureListener.Instance.AddControllerToListening(
                                                    _controller.PortName,
                                                    _controller.SlaveId,
                                                    infoModel.Type,
                                                    locks);

                            isFreshBox = true;
                        }
                    }
                }
                // Restarted only after every controller has been registered, so polling starts
                // with the full set.
                StatusListener.Instance.StartListener();

                // The temperature listener is started only when at least one controller matched as
                // a fresh box, with a one-second delay setting applied first.
                if (isFreshBox)
                {
                    Mint.Hardware.Locks.FreshBox.FreshBoxTemperatureListener.Instance.DelaySeconds = 1;
                    Mint.Hardware.Locks.FreshBox.FreshBoxTemperatureListener.Instance.StartListener();
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                // The listener was stopped above; it runs again with the controllers added so far.
                StatusListener.Instance.StartListener();
                return false;
            }
        }

        /// <summary>
        /// Finds the controller by slave id and wraps each of its locks as LockExt, all sharing
        /// that one controller object; returns null for an unknown slave id, a null lock list or
        /// any exception, and an empty list when the controller has no locks.
        /// </summary>
        public async Task<IEnumerable<Entities.LockExt>?> GetLocksBySlaveId(int slaveid)
        {

            try
            {
                var controllerRes = await _controllersDataController.GetBySlaveIdAsync(slaveid);
                if (controllerRes == null) return null;
                var lockList = new List<LockExt>();
                var lockListRes = await _locksDataController.GetByControllerId(controllerRes.Id);
                if (lockListRes == null) return null;
                foreach (var _lock in lockListRes)
                {
                    var lockExt = new LockExt
                    {
                        Id = _lock.Id,
                        BoxId = _lock.BoxId,
                        Disable = _lock.Disable,
                        HardwareId = _lock.HardwareId,
                        Controller = controllerRes,
                        ControllerId = _lock.ControllerId
                    };

                    lockList.Add(lockExt);
                }
                return lockList;
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns null if the lock or its controller is not found, or if either lookup throws;
        /// unlike GetNotUsedLockList, a missing controller drops the result.
        /// </summary>
        public async Task<Entities.LockExt?> GetLockById(Guid lockId)
        {
            try
            {
                var lockItem = await _locksDataController.GetByIdAsync(lockId);
                if (lockItem == null) return null;
                var controller = await _controllersDataController.GetById(lockItem.ControllerId);
                if (controller == null) return null;
                return new LockExt
                {
                    Id = lockItem.Id,
                    BoxId = lockItem.BoxId,
                    Disable = lockItem.Disable,
                    HardwareId = lockItem.HardwareId,
                    Controller = controller,
                    ControllerId = lockItem.ControllerId
                };
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                return null;
            }
        }
    }
}
