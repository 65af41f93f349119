/*
 * Groups a port name, its baud rate and the communication protocol type used on it.
 */
using Mint.Hardware.Locks.Enums;

namespace LuggageBox.BasicStructure.Entities;

public class PortConfig
{
   public string? PortName { get; set; }
    public int BaudRate { get; set; }
    public CommunicationTypeEnum CommunicationProtocol { get; set; }
}
