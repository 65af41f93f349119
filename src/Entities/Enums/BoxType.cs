/*
 * Kinds of box, distinguishing cooling, freezing and lighting combinations.
 */
namespace LuggageBox.BasicStructure.Entities.Enums
{
    public enum BoxType
    {
        Default,
        Fridge,
        WithLighting,
        FridgeWithLighting,
        Freezer
    }
}
