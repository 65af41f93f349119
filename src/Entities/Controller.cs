/*
 * Describes one hardware controller: its slave id, port name and BoundRate, its firmware, hardware
 * and software versions, serial number, a working flag and an integer protocol code.
 */
using System;

namespace LuggageBox.BasicStructure.Entities;

public class Controller
{
    public Guid Id { get; set; }
    public int SlaveId { get; set; }
    public string? PortName { get; set; }
    public int BoundRate { get; set; }
    public int FirmwareVersion { get; set; }
    public int HardwareVersion { get; set; }
    public ulong SerialNumber { get; set; }
    public int SoftwareVersion { get; set; }
    public bool IsWorking { get; set; }
    public int CommunicationProtocol { get; set; }
}
