/*
 * A flat view of boxes as id and number pairs, wrapped in a nullable list.
 */
using System;
using System.Collections.Generic;

namespace LuggageBox.BasicStructure.Entities;

public class SimplifiedStructure
{
    public List<SimplifiedBox>? ListBoxes { get; set; }
}

public class SimplifiedBox
{
    public Guid BoxId { get; set; }
    public int BoxNumber { get; set; }
}
