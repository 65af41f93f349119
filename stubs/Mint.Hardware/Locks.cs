// Stand-in for the lock controllers' hardware library: communicators, listeners and device search
// over the simulated bus described in SimulatedBus.cs. No serial I/O and no threads.
using Mint.Hardware.Devices.Entities;
using Mint.Hardware.Locks.Enums;
using Mint.Hardware.Locks.FreshBox;
using Mint.Hardware.Simulation;

namespace Mint.Hardware.Locks
{
    public class LocksCommunicator : IFreshBoxCommunicator
    {
        private readonly string _port;

        internal LocksCommunicator(string port, int slaveId)
        {
            _port = port;
            SlaveId = slaveId;
        }

        public int SlaveId { get; }

        private bool[]? Locks()
        {
            var device = SimulatedBus.Find(_port, SlaveId);
            return device == null ? null : SimulatedBus.Locks(device);
        }

        public bool ReadSlaveId() => SimulatedBus.Find(_port, SlaveId) != null;

        private static bool Exists(bool[] locks, int hardwareId) => hardwareId >= 1 && hardwareId <= locks.Length;

        public bool OpenLock(int hardwareId)
        {
            var locks = Locks();
            if (locks == null || !Exists(locks, hardwareId)) return false;
            locks[hardwareId - 1] = true;
            return true;
        }

        public bool IsLockOpened(int hardwareId)
        {
            var locks = Locks();
            return locks != null && Exists(locks, hardwareId) && locks[hardwareId - 1];
        }

        public List<int>? GetClosedLocks() => LockIds(false);

        public List<int>? GetOpenedLocks() => LockIds(true);

        private List<int>? LockIds(bool opened)
        {
            var locks = Locks();
            return locks == null ? null : Enumerable.Range(1, locks.Length).Where(id => locks[id - 1] == opened).ToList();
        }

        public void SetDesiredTemperature(int hardwareId, float temperature)
        {
            var locks = Locks() ?? throw new IOException($"Controller {SlaveId} on {_port} does not answer");
            if (!Exists(locks, hardwareId)) throw new ArgumentOutOfRangeException(nameof(hardwareId));
        }
    }

    public static class Communicator
    {
        /// <summary>
        /// The communicator of a controller on the bus, or null where none answers at that address.
        /// </summary>
        public static LocksCommunicator? GetLocksCommunicator(string? portName, int slaveId, int firmwareVersion, int communicationProtocol) =>
            SimulatedBus.Find(portName, slaveId) == null ? null : new LocksCommunicator(portName!, slaveId);

        public static LocksCommunicator? GetLocksCommunicator(string? portName, int slaveId, DeviceType deviceType, CommunicationTypeEnum communicationProtocol) =>
            GetLocksCommunicator(portName, slaveId, (int)deviceType, (int)communicationProtocol);
    }

    public class StatusListener
    {
        public static StatusListener Instance { get; } = new();

        private readonly List<(string Port, int SlaveId)> _controllers = new();

        /// <summary>
        /// Raised with the port, the slave id and a reason when a listened controller does not
        /// answer.
        /// </summary>
        public event Action<string, byte, object>? ReadErrorHandled;

        public void AddControllerToListening(string? portName, int slaveId, int firmwareVersion, int communicationProtocol, IEnumerable<object> locks)
        {
            lock (_controllers)
            {
                if (!_controllers.Contains((portName ?? "", slaveId))) _controllers.Add((portName ?? "", slaveId));
            }
        }

        public void ClearListeningControllers()
        {
            lock (_controllers) _controllers.Clear();
        }

        /// <summary>
        /// Nothing polls in the background: starting checks each listened controller once.
        /// </summary>
        public void StartListener()
        {
            List<(string Port, int SlaveId)> silent;
            lock (_controllers) silent = _controllers.Where(c => SimulatedBus.Find(c.Port, c.SlaveId) == null).ToList();
            foreach (var (port, slaveId) in silent)
                ReadErrorHandled?.Invoke(port, (byte)slaveId, "No answer");
        }

        public void StopListener()
        {
        }

        /// <summary>
        /// The open flags of a listened controller, indexed by hardware id - 1; null for any other.
        /// </summary>
        public List<bool>? GetControllerLocksStatus(string? portName, byte slaveId)
        {
            lock (_controllers)
            {
                if (!_controllers.Contains((portName ?? "", slaveId))) return null;
            }
            var device = SimulatedBus.Find(portName, slaveId);
            return device == null ? null : SimulatedBus.Locks(device).ToList();
        }
    }
}

namespace Mint.Hardware.Locks.FreshBox
{
    public interface IFreshBoxCommunicator
    {
        void SetDesiredTemperature(int hardwareId, float temperature);
    }

    public class FreshBoxTemperatureListener
    {
        public static FreshBoxTemperatureListener Instance { get; } = new();

        public int DelaySeconds { get; set; }

        // No temperatures are read on the simulated bus, so there is nothing to listen to, start
        // or stop.
        public void AddControllerToListening(string? portName, int slaveId, DeviceType deviceType, IEnumerable<object> locks)
        {
        }

        public void ClearListeningControllers()
        {
        }

        public void StartListener()
        {
        }

        public void StopListener()
        {
        }
    }
}

namespace Mint.Hardware.Locks.Helpers
{
    public static class DeviceTypeHelper
    {
        public static bool IsFreshBox(InfoModel info) => info.Type == DeviceType.FreshBox;
    }

    public static class DeviceHelper
    {
        public static IEnumerable<string> GetAllPorts() => SimulatedBus.Devices().Select(d => d.Port).Distinct().ToList();

        /// <summary>
        /// The controllers that answer on the port with a slave id from 1 to maxSlaveId, in slave id order.
        /// </summary>
        public static IEnumerable<InfoModel> SearchDevices(string portName, int baudRate, int maxSlaveId, CommunicationTypeEnum communicationType) =>
            SimulatedBus.Devices()
                .Where(d => d.Port == portName && d.SlaveId >= 1 && d.SlaveId <= maxSlaveId)
                .OrderBy(d => d.SlaveId)
                .Select(SimulatedBus.Info)
                .ToList();

        public static InfoModel? SearchDeviceBySlaveId(string portName, int baudRate, int slaveId, CommunicationTypeEnum communicationType) =>
            GetDeviceInfo(portName, baudRate, (byte)slaveId, communicationType);

        public static InfoModel? GetDeviceInfo(string portName, int baudRate, byte slaveId, CommunicationTypeEnum communicationType)
        {
            var device = SimulatedBus.Find(portName, slaveId);
            return device == null ? null : SimulatedBus.Info(device);
        }
    }
}

namespace Mint.Hardware.Modbus
{
    public static class ModbusDeviceHelper
    {
        public static IEnumerable<string> GetAllPorts() => Locks.Helpers.DeviceHelper.GetAllPorts();
    }
}
