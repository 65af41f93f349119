/*
 * A titled reason entry, classified by a ReasonType value.
 */
using System;
using LuggageBox.BasicStructure.Enums;

namespace LuggageBox.BasicStructure.Entities;

public class Reason
{
    public Guid Id { get; set; }
    public string? Title { get; set; }
    public ReasonType Type { get; set; }
}
