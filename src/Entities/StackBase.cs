/*
 * Stack fields without boxes, where OrderBy is marked required and limited to 1 through 1000 when
 * data-annotation validation runs.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace LuggageBox.BasicStructure.Entities;

public class StackBase
{
    public Guid Id { get; set; }
    public int Number { get; set; }
    public string? Description { get; set; }
    
    [Required]
    [Range(1, 1000, ErrorMessage = "OrderBy invalid (1-1000).")]
    public int OrderBy { get; set; }
    public int Type { get; set; }
    public string? Options { get; set; }
}
