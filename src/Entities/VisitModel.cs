/*
 * Holds one visit record as written to or read from the Visits table, stamped with its creation
 * time when constructed.
 */
using System;
using LuggageBox.BasicStructure.Enums;

namespace LuggageBox.BasicStructure.Entities;

public class VisitModel
{
    public VisitModel()
    {
        // Local time, not UTC; a caller can overwrite it before calling Create.
        CreateAt = DateTime.Now;
    }
    
    public int Id { get; set; }

    public VisitPageEnum Page { get; set; }
    
    public string Code { get; set; }
    
    public string Description { get; set; }
    
    public DateTime CreateAt { get; set; }
    
    public string User { get; set; }
}
