namespace LuggageBox.BasicStructure.Enums
{
    /// <summary>
    /// Stored by number in ParcelItems.Status.
    /// </summary>
    public enum ParcelItemStatusEnum
    {
        ReadyToPickUp,
        Received,
        Canceled
    }
}
