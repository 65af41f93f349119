namespace LuggageBox.BasicStructure.Entities.Enums
{
    /// <summary>
    /// Values of StackBase.Type, an int; 1 is the Stacks table default.
    /// </summary>
    public static class StackType
    {
        public const int Default = 1;
    }
}
