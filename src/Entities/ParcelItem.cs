using System;
using LuggageBox.BasicStructure.Enums;

namespace LuggageBox.BasicStructure.Entities;

/// <summary>
/// One item of a parcel, placed in a box. BoxNumber is not stored; the service fills it in.
/// </summary>
public class ParcelItem
{
    public Guid Id { get; set; }
    public Guid ParcelId { get; set; }
    public Guid StackId { get; set; }
    public Guid BoxId { get; set; }
    public int BoxNumber { get; set; }
    public string? ParcelItemNumber { get; set; }
    public string? CourierCode { get; set; }
    public string? CancelCode { get; set; }
    public string? Descriptions { get; set; }
    public ParcelItemStatusEnum Status { get; set; }
}
