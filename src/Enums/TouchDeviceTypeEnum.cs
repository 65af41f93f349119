/*
 * Touch device kinds; Unknown is the zero default value.
 */
namespace LuggageBox.BasicStructure.Enums
{
    public enum TouchDeviceTypeEnum
    {
        Unknown,
        eGalax,
        ILITEK,
        PM1415,
    }
}
