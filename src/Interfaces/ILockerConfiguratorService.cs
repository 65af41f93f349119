/*
 * Configures lock controllers over a serial port. GetAvailablePorts lists port names, and the
 * other calls take a port name, baud rate and communication protocol, plus a slave id when
 * addressing one controller. Reading with a slave id returns one InfoModel, and without one
 * returns a list; ChangeConfigurationPort takes a new port name.
 */
using Mint.Hardware.Devices.Entities;
using Mint.Hardware.Locks.Enums;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LuggageBox.BasicStructure.Interfaces
{
    public interface ILockerConfiguratorService
    {
        Task<IEnumerable<string>> GetAvailablePorts();
        Task<InfoModel> GetInfoModel(string portName, int baudRate, int slaveId, CommunicationTypeEnum communicationProtocol);
        Task<bool> AutoConfiguration(string portName, int baudRate, CommunicationTypeEnum communicationProtocol);
        Task<bool> ConfigurationBySlaveId(string portName, int baudRate, int slaveId, CommunicationTypeEnum communicationProtocol);
        Task<bool> AutoConfigurationAndCreateBoxes(string portName, int baudRate, CommunicationTypeEnum communicationProtocol, bool enableCastConfig = false);
        Task<InfoModel> TryReadSlaveIdController(string portName, int baudRate, int slaveId, CommunicationTypeEnum communicationProtocol);
        Task<IEnumerable<InfoModel>> TryReadSlaveIdController(string portName, int baudRate, CommunicationTypeEnum communicationProtocol);
        Task<bool> ChangeConfigurationPort(string portName);
    }
}
