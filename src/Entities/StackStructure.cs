namespace LuggageBox.BasicStructure.Entities;

public class StackStructure : BoxesStack
{
    public StackStructure(){}
    
    /// <summary>
    /// Same copy as BoxesStackLightExt: Boxes shares the source list.
    /// </summary>
    public StackStructure(BoxesStack boxesStack)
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
