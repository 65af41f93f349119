/*
 * Logs one user action on a box, with a description, a timestamp and a flag marking whether it is
 * synced.
 */
using System;
using LuggageBox.BasicStructure.Enums;

namespace LuggageBox.BasicStructure.Entities;

public class BoxInfoDetails
{
    public Guid Id { get; set; }
    public Guid BoxId { get; set; }
    public Guid UserId { get; set; }
    public BoxInfoActions Action { get; set; }
    public string? Description { get; set; }
    public bool IsSync { get; set; }
    public DateTime DateTime { get; set; }
}
