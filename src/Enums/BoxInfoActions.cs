namespace LuggageBox.BasicStructure.Enums
{
    public enum BoxInfoActions
    {
        // ReSharper disable once InconsistentNaming
        // ReSharper disable once UnusedMember.Global
        Unknown,

        Open,
        OpenFail,
        MarkAsBroken,
        StoreLuggage,
        Cleaning,
        Received,
        MarkAsWorking,
        Intrusion
    }
}
