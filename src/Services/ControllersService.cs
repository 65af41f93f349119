/*
 * Keeps the stored list of lock controllers in step with the devices found on the machine's serial
 * ports, and relays controller read failures to the lock service. UpdateControllersData scans
 * every port and inserts or rewrites records keyed by slave id. ChangeControllerWorkingStatus sets
 * a record's working flag and then starts the lock status listener. Read errors raised by the
 * shared StatusListener singleton are mapped to a stored controller id and passed to
 * ILockService.OnControllerNotWorks.
 */
using LuggageBox.BasicStructure.DataAccess.Controller;
using LuggageBox.BasicStructure.Entities;
using LuggageBox.BasicStructure.Helpers;
using LuggageBox.BasicStructure.Interfaces;
using Mint.Hardware.Devices.Entities;
using Mint.Hardware.Locks;
using Mint.Hardware.Locks.Enums;
using Mint.Hardware.Locks.Helpers;
using Serilog;

namespace LuggageBox.BasicStructure.Services;

public class ControllersService : IControllersService
{
    #region fields

    private readonly ControllersDataController _controllersDataController;
    private readonly ILockService _lockService;
    
    /// <summary>
    /// Expression-bodied, so each use builds a context logger from whatever Log.Logger is at that
    /// moment rather than capturing it once.
    /// </summary>
    private static ILogger Logger => Log.Logger.ForContext<ControllersService>();

    #endregion
    
    public ControllersService(ControllersDataController controllersDataController,
        ILockService lockService)
    {
        _controllersDataController = controllersDataController;
        _lockService = lockService;
        // Subscribes to the process-wide StatusListener singleton, so every constructed instance
        // adds its own handler and a single read error is handled once per instance.
        StatusListener.Instance.ReadErrorHandled += (comPort, slaveId, additionalData) => ControllerNotWorks(comPort, slaveId, additionalData);
    }

    public Task<IEnumerable<Controller>> GetAll()
    {
        return _controllersDataController.GetAllAsync();
    }

    public Task<Controller> GetById(Guid controllerId)
    {
        return _controllersDataController.GetById(controllerId);
    }
    
    /// <summary>
    /// Returns false without writing when the id is empty or no record exists; otherwise returns
    /// the data layer's result. Exceptions are logged and rethrown.
    /// </summary>
    public async Task<bool> ChangeControllerWorkingStatus(Guid controllerId, bool isWorking)
    {
        try
        {
            Logger.Here().Information($"ChangeControllerWorkingStatus Controller Id: {controllerId} Is working: {isWorking}");
            if (controllerId == Guid.Empty) return false;

            var controller = await _controllersDataController.GetById(controllerId);
            if (controller == null) return false;

            var res = await _controllersDataController.SetIsWorkingStatusById(controllerId, isWorking);
            if (res)
            {
                // Runs only after a successful write; a failed write returns false without
                // starting the listener.
                await _lockService.LockStatusListenerStart();
            }
            return res;
        }
        catch (Exception ex)
        {
            Logger.Here().Error(ex, ex.Message);
            throw;
        }
    }
    
    /// <summary>
    /// Returns false when there are no ports, when any insert or update reports failure, or when an
    /// exception is thrown (logged, not rethrown). Records written before a failure stay written.
    /// </summary>
    public async Task<bool> UpdateControllersData()
    {
        try
        {
            var ports = DeviceHelper.GetAllPorts();
            if (ports == null || ports.Count() == 0) return false;
            foreach (var portName in ports)
            {
                IEnumerable<InfoModel> devices = DeviceHelper.SearchDevices(portName, 115200, 240,
                    CommunicationTypeEnum.Modbus);
                foreach (var device in devices)
                {
                    // Matching uses the slave id alone, so a device with a known slave id found on
                    // a different port rewrites that record's PortName instead of adding a second
                    // record.
                    var controller = await _controllersDataController.GetBySlaveIdAsync(device.SlaveId);
                    if (controller == null)
                    {
                        // New records get a fresh Guid and start as working; BoundRate is left at
                        // its default.
                        var controllerModel = new Controller
                        {
                            Id = Guid.NewGuid(),
                            SlaveId = device.SlaveId,
                            PortName = portName,
                            FirmwareVersion = (int)device.Type,
                            HardwareVersion = device.HardwareVersion,
                            SerialNumber = device.SerialNumber,
                            SoftwareVersion = device.SoftwareVersion,
                            IsWorking = true
                        };
                        var isCreated = await _controllersDataController.InsertOrUpdateAsync(controllerModel);
                        if (!isCreated) return false;
                    }
                    else
                    {
                        // IsWorking is not compared, so a controller marked not working whose
                        // port, type, versions and serial all still match is skipped and stays not
                        // working. Any single difference rewrites the record and sets it back to
                        // working.
                        if (portName != controller.PortName 
                            || (int)device.Type != controller.FirmwareVersion 
                            || device.HardwareVersion != controller.HardwareVersion
                            || device.SerialNumber != controller.SerialNumber
                            || device.SoftwareVersion != controller.SoftwareVersion)
                        {
                            // Keeps the stored Id and BoundRate and takes every other field from
                            // the scanned device.
                            var controllerModel = new Controller
                            {
                                Id = controller.Id,
                                SlaveId = device.SlaveId,
                                PortName = portName,
                                FirmwareVersion = (int)device.Type,
                                HardwareVersion = device.HardwareVersion,
                                SerialNumber = device.SerialNumber,
                                SoftwareVersion = device.SoftwareVersion,
                                BoundRate = controller.BoundRate,
                                IsWorking = true
                            };
                            var isUpdated = await _controllersDataController.InsertOrUpdateAsync(controllerModel);
                            if (!isUpdated) return false;
                        }
                    }
                }
            }

            return true;
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            return false;
        }
    }
    
    /// <summary>
    /// Handler for StatusListener read errors: turns the slave id into the stored controller's Guid
    /// and raises OnControllerNotWorks with it, doing nothing if no subscriber is attached. The
    /// lookup uses the slave id only; comPort appears only in the log.
    /// </summary>
    private async Task ControllerNotWorks(string comPort, byte slaveId, object additionalData)
    {
        try
        {
            Logger.Here().Information($"ControllerNotWorks SlaveId: {slaveId}; comPort: {comPort}");

            var controller = await _controllersDataController.GetBySlaveIdAsync(slaveId);
            if (controller == null)
            {
                // An unknown slave id is logged and dropped, and no event is raised.
                Logger.Here().Error("Controller Id not exist");
                return;
            }
            
            _lockService.OnControllerNotWorks?.Invoke(controller.Id);
        }
        catch (Exception ex)
        {
            Logger.Here().Error(ex, ex.Message);
            throw;
        }
    }
}
