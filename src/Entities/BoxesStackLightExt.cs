namespace LuggageBox.BasicStructure.Entities;

public class BoxesStackLightExt : BoxesStack
{
    public BoxesStackLightExt(){}
    
    /// <summary>
    /// Copies the stack fields; the Boxes list is shared with the source, not copied.
    /// </summary>
    public BoxesStackLightExt(BoxesStack boxesStack)
    {
        Id = boxesStack.Id;
        Number = boxesStack.Number;
        Options = boxesStack.Options;
        OrderBy = boxesStack.OrderBy;
        Type = boxesStack.Type;
        Description = boxesStack.Description;
        Boxes = boxesStack.Boxes;
    }
    
    public StackLightModel? StackLight { get; set; }
}
