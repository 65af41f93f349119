/*
 * Discovers and registers locker controllers on a serial Modbus line, storing what it finds
 * through the data controllers for controllers, locks, stacks, stack lights and boxes. Every
 * public hardware method follows the same bracket: it stops both singleton listeners and clears
 * their controller lists so nothing else talks on the port, does its scan or database work, then
 * calls _lockService.LockStatusListenerStart on success and in the catch block alike. Process
 * registers a controller and its closed locks without touching boxes, while
 * ProcessAndCreateStructure also builds one stack per controller plus boxes and binds locks to
 * them. The _realBoxNumber field carries the running box number across the devices of one
 * AutoConfigurationAndCreateBoxes call.
 */
using System.Linq.Expressions;
using LuggageBox.BasicStructure.DataAccess.Controller;
using LuggageBox.BasicStructure.Entities;
using LuggageBox.BasicStructure.Entities.Enums;
using LuggageBox.BasicStructure.Helpers;
using LuggageBox.BasicStructure.Interfaces;
using Mint.Hardware.Devices.Entities;
using Mint.Hardware.Locks;
using Mint.Hardware.Locks.Enums;
using Mint.Hardware.Locks.FreshBox;
using Mint.Hardware.Locks.Helpers;
using Mint.Hardware.Modbus;
using Serilog;

namespace LuggageBox.BasicStructure.Services;

/// <summary>
/// Failures are logged and turned into false or null results rather than thrown to callers.
/// </summary>
public class LockerConfiguratorService : ILockerConfiguratorService
{
    /// <summary>
    /// The five stores that configuration reads and rewrites; the wiping methods clear all of them
    /// together.
    /// </summary>
    private readonly BoxesDataController _boxesDataController;
    private readonly ControllersDataController _controllersDataController;
    private readonly LocksDataController _locksDataController;
    private readonly StacksDataController _stacksDataController;
    private readonly StackLightDataController _stackLightDataController;

    private readonly ILockService _lockService;

    /// <summary>
    /// Next box number to hand out; reset to 1 at the start of AutoConfigurationAndCreateBoxes and
    /// advanced only after a numbered box is stored, so numbering runs on across all stacks of one
    /// run.
    /// </summary>
    private int _realBoxNumber;
    
    /// <summary>
    /// Each access builds a logger from the global Serilog logger, tagged with this class as its
    /// source context.
    /// </summary>
    private static ILogger Logger => Log.Logger.ForContext<LockerConfiguratorService>();
    
    
    public LockerConfiguratorService(ILockService lockService, BoxesDataController boxesDataController, ControllersDataController controllersDataController, LocksDataController locksDataController, StacksDataController stacksDataController, StackLightDataController stackLightDataController)
    {
        _lockService = lockService;
        _boxesDataController = boxesDataController;
        _controllersDataController = controllersDataController;
        _locksDataController = locksDataController;
        _stacksDataController = stacksDataController;
        _stackLightDataController = stackLightDataController;
    }

    /// <summary>
    /// Lists serial port names without touching the listeners; on an exception the task carries
    /// null, not an empty list.
    /// </summary>
    public Task<IEnumerable<string>> GetAvailablePorts()
    {
        try
        {
            var res = ModbusDeviceHelper.GetAllPorts();
            return Task.FromResult(res);
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            return Task.FromResult<IEnumerable<string>>(null);
        }
    }

    /// <summary>
    /// slaveId is narrowed to a byte for the read, so a value of 300 addresses device 44.
    /// </summary>
    public async Task<InfoModel?> GetInfoModel(string portName, int baudRate, int slaveId, CommunicationTypeEnum communicationType)
    {
        try
        {
            // The same four calls open every hardware method here, silencing status and
            // temperature polling while the port is used directly.
            StatusListener.Instance.StopListener();
            StatusListener.Instance.ClearListeningControllers();
            FreshBoxTemperatureListener.Instance.StopListener();
            FreshBoxTemperatureListener.Instance.ClearListeningControllers();
            
            var device = DeviceHelper.GetDeviceInfo(portName, baudRate, (byte)slaveId, communicationType);
            await _lockService.LockStatusListenerStart();
            return device;
        }
        catch (Exception ex)
        {
            Logger.Here().Error(ex, ex.Message);
            // The listeners were stopped above; they run again as after a success.
            await _lockService.LockStatusListenerStart();
            return null;
        }
    }

    /// <summary>
    /// Adds controllers and locks on top of the stored configuration without deleting anything;
    /// already known controllers and locks are reused.
    /// </summary>
    public async Task<bool> AutoConfiguration(string portName, int baudRate, CommunicationTypeEnum communicationProtocol)
    {
        try
        {
            StatusListener.Instance.StopListener();
            StatusListener.Instance.ClearListeningControllers();
            FreshBoxTemperatureListener.Instance.StopListener();
            FreshBoxTemperatureListener.Instance.ClearListeningControllers();
            
            // The scan always runs at 115200 with the same fixed argument of 240, whatever
            // baudRate is passed; baudRate is only written into newly created controller records.
            var devices = DeviceHelper.SearchDevices(portName, 115200, 240, communicationProtocol);
            var res = false;
            foreach (var device in devices)
            {
                // True if at least one controller was stored with its locks.
                res |= await Process(portName, baudRate, communicationProtocol, device);
                // Spaces out the handling of consecutive devices by 50 ms; the |= above is
                // non-short-circuiting, so Process runs for every device even after one has
                // succeeded.
                await Task.Delay(50);
            }
               
            await _lockService.LockStatusListenerStart();
            return res;
        }
        catch (Exception ex)
        {
            Logger.Here().Error(ex, ex.Message);
            await _lockService.LockStatusListenerStart();
            return false;
        }
    }

    
    /// <summary>
    /// Replaces the whole stored configuration with the single controller at slaveId, its locks
    /// only, and no stacks or boxes.
    /// </summary>
    public async Task<bool> ConfigurationBySlaveId(string portName, int baudRate, int slaveId, CommunicationTypeEnum communicationProtocol)
    {
        try
        {
            StatusListener.Instance.StopListener();
            StatusListener.Instance.ClearListeningControllers();
            FreshBoxTemperatureListener.Instance.StopListener();
            FreshBoxTemperatureListener.Instance.ClearListeningControllers();
            
            // The device is searched first, so nothing is wiped when it does not answer.
            var deviceInfo = DeviceHelper.SearchDeviceBySlaveId(portName, baudRate, slaveId, communicationProtocol);
            if (deviceInfo == null)
            {
                await _lockService.LockStatusListenerStart();
                return false;
            }

            // Clears every box, stack light, stack, lock and controller record, so Process below
            // finds no existing controller or lock and takes its create branches.
            await _boxesDataController.RemoveAll();
            await _stackLightDataController.RemoveAll();
            await _stacksDataController.RemoveAll();
            
            await _locksDataController.RemoveAll();
            await _controllersDataController.RemoveAll();
            
            // The tables stay empty if Process fails, for example when the communicator cannot be
            // built or no lock list is read.
            var res = await Process(portName, baudRate, communicationProtocol, deviceInfo);

            await _lockService.LockStatusListenerStart();
            return res;
        }
        catch (Exception ex)
        {
            Logger.Here().Error(ex, ex.Message);
            await _lockService.LockStatusListenerStart();
            return false;
        }
    }
    
    /// <summary>
    /// Unlike the lookup it resembles, GetInfoModel, this reaches the device through a bus scan
    /// rather than a direct read.
    /// </summary>
    public async Task<InfoModel?> TryReadSlaveIdController(string portName, int baudRate, int slaveId, CommunicationTypeEnum communicationProtocol)
    {
        try
        {
            StatusListener.Instance.StopListener();
            StatusListener.Instance.ClearListeningControllers();
            FreshBoxTemperatureListener.Instance.StopListener();
            FreshBoxTemperatureListener.Instance.ClearListeningControllers();
            
            // The scan runs at baudRate, and the result is filtered to that exact address; null
            // when nothing answers.
            var devices = DeviceHelper.SearchDevices(portName, baudRate, 240, communicationProtocol);
            await _lockService.LockStatusListenerStart();
            // Also null when other addresses answered but none matches slaveId, since
            // FirstOrDefault then yields null.
            return !devices.Any() ? null : devices.FirstOrDefault(item => item.SlaveId == (byte)slaveId);
        }
        catch (Exception ex)
        {
            Logger.Here().Error(ex, ex.Message);
            await _lockService.LockStatusListenerStart();
            return null;
        }
    }
    /// <summary>
    /// Reports every device found, without filtering or storing anything.
    /// </summary>
    public async Task<IEnumerable<InfoModel>?> TryReadSlaveIdController(string portName, int baudRate, CommunicationTypeEnum communicationType)
    {
        try
        {
            StatusListener.Instance.StopListener();
            StatusListener.Instance.ClearListeningControllers();
            FreshBoxTemperatureListener.Instance.StopListener();
            FreshBoxTemperatureListener.Instance.ClearListeningControllers();
            
            // The scan rate is fixed at 115200 and baudRate is not used; an empty scan is reported
            // as null rather than an empty sequence.
            var devices = DeviceHelper.SearchDevices(portName, 115200, 240, communicationType);
            await _lockService.LockStatusListenerStart();
            return !devices.Any() ? null : devices;
        }
        catch (Exception ex)
        {
            Logger.Here().Error(ex, ex.Message);
            await _lockService.LockStatusListenerStart();
            return null;
        }
    }

    /// <summary>
    /// Rebuilds everything from scratch: controllers, one stack and stack light per controller,
    /// boxes and locks bound to boxes; enableCastConfig switches on the fixed layouts for 5-lock
    /// and 11-lock controllers.
    /// </summary>
    public async Task<bool> AutoConfigurationAndCreateBoxes(string portName, int baudRate, CommunicationTypeEnum communicationProtocol, bool enableCastConfig = false)
    {
        try
        {
            StatusListener.Instance.StopListener();
            StatusListener.Instance.ClearListeningControllers();
            FreshBoxTemperatureListener.Instance.StopListener();
            FreshBoxTemperatureListener.Instance.ClearListeningControllers();
            
            // Stored data is wiped before the scan, so when no device answers the method returns
            // false with all tables left empty.
            await _boxesDataController.RemoveAll();
            await _stackLightDataController.RemoveAll();
            await _stacksDataController.RemoveAll();
            
            await _locksDataController.RemoveAll();
            await _controllersDataController.RemoveAll();
                        
            // Scan parameters match AutoConfiguration: fixed 115200 and 240, with baudRate only
            // stored on created controllers.
            var devices = DeviceHelper.SearchDevices(portName, 115200, 240, communicationProtocol);
            var res = false;

            // Numbering restarts per run; a first controller with 4 locks in the default layout
            // gets boxes 1 to 4, and the next controller starts at 5.
            _realBoxNumber = 1;
            foreach (var device in devices)
            {
                res |= await ProcessAndCreateStructure(portName, baudRate, communicationProtocol, device, enableCastConfig);
                await Task.Delay(50);
            }

            await _lockService.LockStatusListenerStart();
            
            return res;
        }
        catch (Exception ex)
        {
            Logger.Here().Error(ex, ex.Message);
            await _lockService.LockStatusListenerStart();
            return false;
        }
    }
    
    
    /// <summary>
    /// Registers one scanned device as a controller and adds a lock record for each closed lock it
    /// reports; it returns false if the controller cannot be created, no communicator is built or
    /// no lock list is read, and true otherwise.
    /// </summary>
    private async Task<bool> Process(string portName, int baudRate, CommunicationTypeEnum communicationProtocol, InfoModel deviceInfoModel)
    {
        try
        {
            Logger.Here().Information("LockerConfiguratorService Start Process for SlaveId: {0}", deviceInfoModel.SlaveId);
            var controllerModel = new Entities.Controller
            {
                SlaveId = deviceInfoModel.SlaveId,
                PortName = portName,
                BoundRate = baudRate,
                CommunicationProtocol = (int)communicationProtocol,
                FirmwareVersion = (int)deviceInfoModel.Type,
                HardwareVersion = deviceInfoModel.HardwareVersion,
                SerialNumber = deviceInfoModel.SerialNumber,
                SoftwareVersion = deviceInfoModel.SoftwareVersion,
                IsWorking = true,
            };

            // The model built above is only used to create a new record; an existing controller
            // keeps its stored fields and only its Id is taken.
            var controller  = await _controllersDataController.GetBySlaveIdAsync(deviceInfoModel.SlaveId);
            if (controller == null)
            {
                Logger.Here().Information("LockerConfiguratorService Process controller is null");
                controllerModel.Id = Guid.NewGuid();
                var isTryCreated = await _controllersDataController.CreateAsync(controllerModel);
                if (!isTryCreated) return false;
            }
            else
            {
                // Locks created below reference this Id, so they attach to the stored controller
                // either way.
                controllerModel.Id = controller.Id;
            }

            var hardware = Communicator.GetLocksCommunicator(portName, deviceInfoModel.SlaveId, deviceInfoModel.Type,
                communicationProtocol);
            if (hardware == null)
            {
                Logger.Here().Information("BasicStructure LockerConfiguratorService Process hardware == null");
                return false;
            }

            // Hardware ids of the closed locks; they become Lock.HardwareId values, and a null
            // list ends the run with false while a newly created controller stays stored.
            var locks = hardware.GetClosedLocks();
            
            Logger.Here().Information("LockerConfiguratorService Process: SlaveId: {0}  Locks Count: {1}", hardware.SlaveId, locks?.Count);
            // An empty list is not a failure: no locks are added and the method still returns
            // true.
            if (locks == null) return false;
            foreach (var hardwareId in locks)
            {
                // Проверяем существует ли lock или нет, если нет то необходимо создать
                var res = await _locksDataController.GetByHardwareIdAndControllerSlaveId(hardwareId, deviceInfoModel.SlaveId);
                if (res == null)
                {
                    Logger.Information("LockerConfiguratorService Process: Create Lock Start....");
                    Logger.Information("LockerConfiguratorService Process: ControllerId: {0}  HardwareId: {1}", controllerModel.Id, hardwareId);
                    var lockModel = new Entities.Lock
                    {
                        Id = Guid.NewGuid(),
                        ControllerId = controllerModel.Id,
                        HardwareId = hardwareId,
                        Disable = false,
                    };
                    // New locks have no box and are not disabled; the result of CreateAsync is not
                    // checked, so the method still returns true.
                    await _locksDataController.CreateAsync(lockModel);
                }
                else
                {
                    Logger.Information("LockerConfiguratorService Process: Current Lock exist with SlaveId: {0}  HardwareId: {1}", deviceInfoModel.SlaveId, hardwareId);
                }
            }
            return true;
        }
        catch (Exception ex)
        {
            Logger.Here().Error(ex, ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Builds the stored structure for one device: controller if missing, a new stack and stack
    /// light, then boxes with locks laid out by the lock count and enableCastConfig.
    /// </summary>
    private async Task<bool> ProcessAndCreateStructure(string portName, int baudRate, CommunicationTypeEnum communicationProtocol, InfoModel deviceInfoModel, bool enableCastConfig)
    {
        try
        {
            var hardware = Communicator.GetLocksCommunicator(portName, deviceInfoModel.SlaveId, deviceInfoModel.Type, communicationProtocol);
            if (hardware == null)
            {
                Logger.Information("BasicStructure LockerConfiguratorService ProcessAndCreateStructure hardware == null");
                return false;
            }

            // A failed slave id read on the communicator stops this device before anything is
            // written for it.
            var res = hardware.ReadSlaveId();
            if (!res) return false;

            // An existing controller is reused as is; only a missing one is created from the scan
            // data.
            var controller = await _controllersDataController.GetBySlaveIdAsync(deviceInfoModel.SlaveId);
            if (controller == null)
            {
                controller = new Entities.Controller
                {
                    Id = Guid.NewGuid(),
                    SlaveId = deviceInfoModel.SlaveId,
                    PortName = portName,
                    CommunicationProtocol = (int)communicationProtocol,
                    BoundRate = baudRate,
                    FirmwareVersion = (int)deviceInfoModel.Type,
                    HardwareVersion = deviceInfoModel.HardwareVersion,
                    SerialNumber = deviceInfoModel.SerialNumber,
                    SoftwareVersion = deviceInfoModel.SoftwareVersion,
                    IsWorking = true,
                };

                var isControllerCreated = await _controllersDataController.CreateAsync(controller);
                if (!isControllerCreated) return false;
            }

            // The stack number and order both equal the slave id, so slave 3 gets stack 3; a stack
            // is created for every device reaching this point, even if lock reading fails
            // afterwards.
            Entities.StackBase stack = null;
            if (controller != null)
            {
                stack = new Entities.StackBase()
                {
                    Id = Guid.NewGuid(),
                    Number = deviceInfoModel.SlaveId,
                    Description = "Auto created",
                    OrderBy = deviceInfoModel.SlaveId,
                    Type = StackType.Default
                };

                await _stacksDataController.CreateAsync(stack);
                await _stackLightDataController.CreateAsync(new StackLightModel(stack.Id));
            }          
            
            if(stack == null) return false;
            
            // The count read here picks the layout below and, for the fixed layouts, which
            // hardware ids are bound.
            var locks = hardware.GetClosedLocks();
            Logger.Information($"{locks?.Count}");
            
            // Returning here leaves the controller, stack and stack light just created in place,
            // with no boxes.
            if(locks == null) return false;
            
            // Both operands of & are plain bools, so it gives the same result as && here.
            if (locks.Count == 5 & enableCastConfig)
            {
                // Each tuple holds Size, Width and OrderBy for boxes 1 to 6 in order; box 2 is the
                // master box.
                var sizesForStack = new List<(int, int, int)>()
                {
                    (4, 4, 1),
                    (6, 4, 2),
                    (2, 4, 3),
                    (2, 4, 4),
                    (2, 4, 5),
                    (2, 4, 6)
                };

                // A box whose CreateAsync fails is skipped entirely: no number is consumed and no
                // lock is bound to it.
                for (var boxNumber = 1; boxNumber <= sizesForStack.Count; boxNumber++)
                {
                    var box = new Entities.BoxBase
                    {
                        Id = Guid.NewGuid(),
                        StackId = stack.Id,
                        Number = boxNumber == 2 ? 0 : _realBoxNumber,
                        Size = sizesForStack[boxNumber - 1].Item1,
                        Width = sizesForStack[boxNumber - 1].Item2,
                        Disable = false,
                        OrderBy = sizesForStack[boxNumber - 1].Item3,
                        IsMaster = boxNumber == 2,
                        Status = BoxStatus.Free,
                        Type = BoxType.Default
                    };

                    var createdBoxRes = await _boxesDataController.CreateAsync(box);
                    if (!createdBoxRes)
                    {
                        continue;
                    }

                    // The master box takes number 0 and does not consume a box number. Example:
                    // boxes 1,3,4,5,6 get numbers N..N+4 and box 2 carries 0.
                    if (boxNumber != 2) _realBoxNumber++;
                    if (boxNumber == 2) continue;
                    // Locks are taken in list order, skipping the master: box 1 takes locks[0],
                    // boxes 3 to 6 take locks[1] to locks[4], so all five reported locks are used.
                    var lockModel = new Entities.Lock
                    {
                        Id = Guid.NewGuid(),
                        ControllerId = controller.Id,
                        BoxId = box.Id,
                        HardwareId = boxNumber < 2 ? locks[boxNumber - 1] : locks[boxNumber - 2],
                        Disable = false,
                    };
                    await _locksDataController.CreateAsync(lockModel);
                }
            }
            else if (locks.Count == 11 & enableCastConfig)
            {
                // Each tuple holds Size, Width, OrderBy, lock count and the hardware ids to bind;
                // the nine small boxes sit in three OrderBy groups and box 10 is a large box with
                // two locks, 10 and 11.
                var sizesForStack = new List<(int, int, int, int, int[])>()
                {
                    (4, 4, 1, 1, new []{1}),
                    (4, 4, 1, 1, new []{4}),
                    (4, 4, 1, 1, new []{7}),
                    (2, 4, 2, 1, new []{2}),
                    (2, 4, 2, 1, new []{5}),
                    (2, 4, 2, 1, new []{8}),
                    (2, 4, 3, 1, new []{3}),
                    (2, 4, 3, 1, new []{6}),
                    (2, 4, 3, 1, new []{9}),
                    (10, 12, 4, 2, new []{10, 11})
                };

                // All ten boxes get consecutive numbers and none is a master; hardware ids are
                // fixed by the table, not read from list positions.
                for (var boxNumber = 1; boxNumber <= sizesForStack.Count; boxNumber++)
                {
                    var box = new Entities.BoxBase
                    {
                        Id = Guid.NewGuid(),
                        StackId = stack.Id,
                        Number = _realBoxNumber,
                        Size = sizesForStack[boxNumber - 1].Item1,
                        Width = sizesForStack[boxNumber - 1].Item2,
                        Disable = false,
                        OrderBy = sizesForStack[boxNumber - 1].Item3,
                        IsMaster = false,
                        Status = BoxStatus.Free,
                        Type = BoxType.Default
                    };

                    var createdBoxRes = await _boxesDataController.CreateAsync(box);
                    if (!createdBoxRes)
                    {
                        continue;
                    }
                    _realBoxNumber++;
                    
                    // A lock is only bound if that hardware id was reported closed; otherwise the
                    // box is kept without that lock.
                    if (locks.Contains(sizesForStack[boxNumber - 1].Item5[0]))
                    {
                        var lockModel = new Entities.Lock
                        {
                            Id = Guid.NewGuid(),
                            ControllerId = controller.Id,
                            BoxId = box.Id,
                            HardwareId = sizesForStack[boxNumber - 1].Item5[0],
                            Disable = false,
                        };
                        await _locksDataController.CreateAsync(lockModel);
                    }

                    // Only the last row has a second lock id, so only box 10 can receive two
                    // locks.
                    if (sizesForStack[boxNumber - 1].Item4 == 2)
                    {
                        if (locks.Contains(sizesForStack[boxNumber - 1].Item5[1]))
                        {
                            var lockModel = new Entities.Lock
                            {
                                Id = Guid.NewGuid(),
                                ControllerId = controller.Id,
                                BoxId = box.Id,
                                HardwareId = sizesForStack[boxNumber - 1].Item5[1],
                                Disable = false,
                            };
                            await _locksDataController.CreateAsync(lockModel);
                        }
                    }
                }
            }
            else
            {
                // Default layout: one box per reported lock, each Size 1 and Width 4, ordered by
                // the lock's hardware id; with locks 1, 2 and 3 and _realBoxNumber at 7, boxes 7,
                // 8 and 9 are created.
                foreach (var lockNumber in locks)
                {
                    var box = new BoxBase
                    {
                        Id = Guid.NewGuid(),
                        StackId = stack.Id,
                        Number = _realBoxNumber,
                        Size = 1,
                        Width = 4,
                        Disable = false,
                        OrderBy = lockNumber,
                        IsMaster = false,
                        Status = BoxStatus.Free,
                        Type = BoxType.Default
                    };

                    var createdBoxRes = await _boxesDataController.CreateAsync(box);
                    if (!createdBoxRes)
                    {
                        continue;
                    }
                    // Incremented only after a stored box, so failed boxes leave no gaps in the
                    // numbering.
                    _realBoxNumber++;
                    var lockModel = new Entities.Lock
                    {
                        Id = Guid.NewGuid(),
                        ControllerId = controller.Id,
                        BoxId = box.Id,
                        HardwareId = lockNumber,
                        Disable = false,
                    };
                    await _locksDataController.CreateAsync(lockModel);
                }
            }

            return true;
        }
        catch (Exception ex)
        {
            Logger.Here().Error(ex, ex.Message);
            return false;
        }
    }


    /// <summary>
    /// Moves every stored controller to portName through the controllers data store, without
    /// scanning or touching locks and boxes.
    /// </summary>
    public async Task<bool> ChangeConfigurationPort(string portName)
    {
        try
        {
            StatusListener.Instance.StopListener();
            StatusListener.Instance.ClearListeningControllers();
            FreshBoxTemperatureListener.Instance.StopListener();
            FreshBoxTemperatureListener.Instance.ClearListeningControllers();
            
            var res = await _controllersDataController.ChangePortForAllControllers(portName);
            await _lockService.LockStatusListenerStart();
            return res;
        }
        catch (Exception ex)
        {
            Logger.Here().Error(ex, ex.Message);
            await _lockService.LockStatusListenerStart();
            return false;
        }
    }
}
