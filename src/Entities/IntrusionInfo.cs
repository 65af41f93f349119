/*
 * Records an intrusion event on a box lock at a given time, with flags for cancellation and server
 * notification.
 */
using System;

namespace LuggageBox.BasicStructure.Entities;

public class IntrusionInfo
{
    public IntrusionInfo(){}
    public Guid Id { get; set; }
    public Guid BoxId { get; set; }
    public Guid LockId { get; set; }
    public DateTime DateTime { get; set; }
    public bool Canceled { get; set; }
    public bool NotifiedServer { get; set; }
}
