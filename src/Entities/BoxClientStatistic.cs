/*
 * Records per-box usage for one date: the box and stack numbers, how many times it was used and a
 * total time.
 */
using System;

namespace LuggageBox.BasicStructure.Entities;

public class BoxClientStatistic
{
    public BoxClientStatistic(){}
    public Guid Id { get; set; }
    public Guid BoxId { get; set; }
    public int BoxNumber { get; set; }
    public int StackNumber { get; set; }
    public DateTime Date { get; set; } 
    public int QuantityOfUse { get; set; }
    public int TotalTime { get; set; }
}
