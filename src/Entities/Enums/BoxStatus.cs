/*
 * Occupancy states of a box; each Display name equals its member name.
 */
using System.ComponentModel.DataAnnotations;

namespace LuggageBox.BasicStructure.Entities.Enums
{
    public enum BoxStatus
    {
        [Display(Name = "Free")]
        Free,

        [Display(Name = "Busy")]
        Busy,

        [Display(Name = "Reserved")]
        Reserved
    }
}
