using System;

namespace LuggageBox.BasicStructure.Entities;

/// <summary>
/// Marks a parcel as changed on the terminal until the change is synced.
/// </summary>
public class ChangedParcelModel
{
    public Guid Id { get; set; }
    public Guid ParcelId { get; set; }
    public bool IsSync { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
}
