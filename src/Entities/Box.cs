/*
 * Box data in three layers: BoxBase carries the per-box fields, Box adds an optional list of locks
 * and can be built from a BoxBase, and BoxBaseExt adds a usage count.
 */
using System.Collections.Generic;
using LuggageBox.BasicStructure.Entities.Enums;

namespace LuggageBox.BasicStructure.Entities;

public class Box : BoxBase
{
    public Box(){}

    public List<LockExt>? Locks { get; set; }
    
    /// <summary>
    /// Copies each BoxBase property into the new Box by value; Locks gets the same list reference
    /// that was passed in.
    /// </summary>
    public Box(BoxBase boxBase, List<LockExt>? locks)
    {
        Id = boxBase.Id;
        IsMaster = boxBase.IsMaster;
        Disable = boxBase.Disable;
        Number = boxBase.Number;
        OrderBy = boxBase.OrderBy;
        Size = boxBase.Size; 
        Width = boxBase.Width; 
        StackId = boxBase.StackId;
        Status = boxBase.Status;
        Type = boxBase.Type;
        Temperature = boxBase.Temperature;
        DesireTemperature = boxBase.DesireTemperature;
        Deviation = boxBase.Deviation;
        OpenTime = boxBase.OpenTime;

        // A null locks argument leaves Locks at its default null rather than replacing it.
        if (locks != null) Locks = locks;
    }
}

public class BoxBase
{
    public Guid Id { get; set; }
    public int Number { get; set; }
    public Guid StackId { get; set; }
    public BoxType Type { get; set; }
    public int Size { get; set; } 
    public int Width { get; set; }
    public int OrderBy { get; set; }
    public bool Disable { get; set; }
    public bool IsMaster { get; set; }
    public BoxStatus Status { get; set; }
    public float? Temperature { get; set; }
    public float? DesireTemperature { get; set; }
    public float? Deviation { get; set; }
    public int? OpenTime { get; set; }
}

public class BoxBaseExt : BoxBase
{
    public int QuantityOfUse { get; set; }
}
