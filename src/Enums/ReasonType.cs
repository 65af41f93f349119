/*
 * Categories used to filter Reason records through GetAllByType.
 */
namespace LuggageBox.BasicStructure.Enums
{
    public enum ReasonType
    {
        BrokenBox,
        OpenBox,
        Clients
    }
}
