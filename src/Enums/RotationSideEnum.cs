/*
 * Screen rotation sides; Unknown is the zero default value.
 */
namespace LuggageBox.BasicStructure.Enums
{
    public enum RotationSideEnum
    {
        Unknown,
        Normal,
        Left,
        Inverted,
        Right,
    }
}
