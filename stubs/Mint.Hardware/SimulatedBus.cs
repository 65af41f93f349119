// Stand-in for the lock controllers' hardware library (Mint.Hardware.*), which can't be had here.
// It talks to no serial port: the controllers on the bus are described by the environment variable
// SIMULATED_LOCK_CONTROLLERS, entries "port:slaveId:lockCount[:deviceType]" separated by ';'
// (for example "/dev/ttyS0:1:10;/dev/ttyS0:2:5"), read on each call. Hardware ids run 1..lockCount,
// every lock starts closed, and the open state is kept per port and slave id for the process.
using Mint.Hardware.Devices.Entities;
using Mint.Hardware.Locks.Enums;

namespace Mint.Hardware.Devices.Entities
{
    public enum DeviceType
    {
        LockController = 2,
        FreshBox = 3
    }

    public class InfoModel
    {
        public byte SlaveId { get; set; }
        public DeviceType Type { get; set; }
        public int HardwareVersion { get; set; }
        public ulong SerialNumber { get; set; }
        public int SoftwareVersion { get; set; }
    }
}

namespace Mint.Hardware.Locks.Enums
{
    public enum CommunicationTypeEnum
    {
        Modbus = 1
    }
}

namespace Mint.Hardware.Simulation
{
    /// <summary>
    /// The simulated bus: which controllers answer now, and the lock state each one keeps.
    /// </summary>
    internal static class SimulatedBus
    {
        public const string Variable = "SIMULATED_LOCK_CONTROLLERS";

        private static readonly Dictionary<(string Port, int SlaveId), bool[]> OpenedLocks = new();

        public record Device(string Port, int SlaveId, int LockCount, DeviceType Type);

        public static List<Device> Devices()
        {
            var devices = new List<Device>();
            var text = Environment.GetEnvironmentVariable(Variable) ?? "";
            foreach (var entry in text.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var parts = entry.Split(':');
                if (parts.Length < 3 || !int.TryParse(parts[1], out var slaveId) || !int.TryParse(parts[2], out var lockCount))
                    throw new FormatException($"{Variable}: '{entry}' is not port:slaveId:lockCount[:deviceType]");
                var type = parts.Length > 3 ? (DeviceType)int.Parse(parts[3]) : DeviceType.LockController;
                devices.Add(new Device(parts[0], slaveId, lockCount, type));
            }
            return devices;
        }

        public static Device? Find(string? port, int slaveId) =>
            Devices().FirstOrDefault(d => d.Port == port && d.SlaveId == slaveId);

        public static InfoModel Info(Device device) => new()
        {
            SlaveId = (byte)device.SlaveId,
            Type = device.Type,
            HardwareVersion = 1,
            SerialNumber = (ulong)device.SlaveId,
            SoftwareVersion = 1
        };

        /// <summary>
        /// The open flags of a controller, indexed by hardware id - 1, sized to its current lock count.
        /// </summary>
        public static bool[] Locks(Device device)
        {
            lock (OpenedLocks)
            {
                var key = (device.Port, device.SlaveId);
                if (!OpenedLocks.TryGetValue(key, out var locks) || locks.Length != device.LockCount)
                {
                    var resized = new bool[device.LockCount];
                    if (locks != null) Array.Copy(locks, resized, Math.Min(locks.Length, resized.Length));
                    OpenedLocks[key] = locks = resized;
                }
                return locks;
            }
        }
    }
}
