/*
 * Pairs a single temperature reading with the box and stack it belongs to.
 */
using System;

namespace LuggageBox.BasicStructure.Entities;

public class BoxTemperature
{
    public BoxTemperature(){}
    public Guid BoxId { get; set; }
    public Guid StackId { get; set; }
    public float Temperature { get; set; }
}
