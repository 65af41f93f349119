/*
 * Lock maps a lock's hardware id to its controller and box, and LockExt adds runtime state such as
 * temperature, the controller object and open flags.
 */
using System;

namespace LuggageBox.BasicStructure.Entities;

public class Lock
{
    public Lock(){}
    public Guid Id { get; set; }
    public Guid ControllerId { get; set; }
    public Guid BoxId { get; set; }  
    public int HardwareId { get; set; }
    public bool Disable { get; set; }
}

public class LockExt : Lock
{
    public LockExt(){}
    
    /// <summary>
    /// Copies only the five Lock fields, so the LockExt-only properties stay at their defaults.
    /// </summary>
    public LockExt(Lock lockItem)
    {
        Id = lockItem.Id;
        ControllerId = lockItem.ControllerId;
        BoxId = lockItem.BoxId;
        HardwareId = lockItem.HardwareId;
        Disable = lockItem.Disable;
    }
    
    public float? Temperature { get; set; }
    public Controller? Controller { get; set; }
    public bool IsLockOpen { get; set; }
    public bool AuthorizedOpening { get; set; }
}
