/*
 * Turns a rotation side into a fixed pair of strings: a lowercase side name and a nine-number
 * matrix written as space-separated text. The constructor handles four sides, each through its own
 * case. For Unknown, or any value without a case, both fields stay null, so callers must check for
 * null before using them.
 */
using LuggageBox.BasicStructure.Enums;

namespace LuggageBox.BasicStructure.Entities
{
    public class DisplayRotationModel
    {
        public readonly string SideName;
        public readonly string Matrix;

        public DisplayRotationModel(RotationSideEnum side)
        {
            switch (side)
            {
                case RotationSideEnum.Normal:
                    SideName = "normal";
                    Matrix = "1 0 0 0 1 0 0 0 1";
                    break;
                case RotationSideEnum.Right:
                    SideName = "right";
                    Matrix = "0 1 0 -1 0 1 0 0 1";
                    break;
                case RotationSideEnum.Left:
                    SideName = "left";
                    Matrix = "0 -1 1 1 0 0 0 0 1";
                    break;
                case RotationSideEnum.Inverted:
                    SideName = "inverted";
                    Matrix = "-1 0 1 0 -1 1 0 0 1";
                    break;
            }
        }
    }
}
