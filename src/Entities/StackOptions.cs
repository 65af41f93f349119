using System;

namespace LuggageBox.BasicStructure.Entities;

/// <summary>
/// Pairs a stack id with its options string so the options can be handled separately.
/// </summary>
public class StackOptions
{
    public Guid Id { get; set; }
    public string? Options { get; set; }
}
