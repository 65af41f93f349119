using System;
using System.Collections.Generic;

namespace LuggageBox.BasicStructure.Entities;

/// <summary>
/// A parcel delivered to the terminal; its items lie in the boxes.
/// </summary>
public class Parcel
{
    public Guid Id { get; set; }
    public string? ParcelNumber { get; set; }
    public string? CustomerCode { get; set; }
    public DateTime StartDeliveryAt { get; set; }
    public DateTime EndDeliveryAt { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public List<ParcelItem> ParcelItems { get; set; } = new();
}
