/*
 * Defines fixed numeric action codes; an unset value defaults to zero, Unknown.
 */
namespace LuggageBox.BasicStructure.Entities.Enums;

public enum BoxInfoActions
{
    Unknown = 0,
    Open = 1,
    OpenFAIL = 2,
    MarkAsBroken = 3,
    StoreLuggage = 4,
    Cleaning = 5,
    Received = 6,
    MarkAsWorking = 7,
    Intrusion = 8
}
