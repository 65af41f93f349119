/*
 * Holds one advanced setting record: a name, a setting type, an on/off flag and an options string.
 */
using System;
using LuggageBox.BasicStructure.Entities.Enums;

namespace LuggageBox.BasicStructure.Entities;

public class AdvancedSettings
{
    public AdvancedSettings(){}

    public Guid Id { get; set; }
    public string? Name { get; set; }
    public TypeAdvancedSetting Type { get; set; }
    public bool Enabled { get; set; }
    public string? Options { get; set; }
}
