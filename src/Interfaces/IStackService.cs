/*
 * Declares the asynchronous operations for stacks, their light configuration, their layout
 * structure and generated test layouts. Each member returns a Task, and every create, update and
 * delete reports its outcome as a bool.
 */
using LuggageBox.BasicStructure.Entities;

namespace LuggageBox.BasicStructure.Interfaces;

public interface IStackService
{
    Task<bool> Create(StackBase stack);
    Task<bool> Delete(Guid stackId);
    Task<bool> Update(StackBase stack);
    Task<bool> Update(StackStructure stack);
    Task<bool> UpdateStackNumber(Guid stackId, int newNumber);
    Task<IEnumerable<BoxesStack>> GetAll();
    /// <summary>
    /// The nullable results here and below let the lookup come back empty, so callers must check
    /// for null.
    /// </summary>
    Task<BoxesStack?> GetById(Guid stackId);
    Task<StackBase?> GetByBoxId(Guid boxId);
    Task<BoxesStack?> GetMasterStack();
    Task<StackBase?> GetMasterStackBase();

    Task<bool> CreateStackLightConfig(StackLightModel stackLight);
    Task<StackLightModel?> GetStackLightConfigByStackId(Guid stackId);
    Task<bool> UpdateStackLightConfig(StackLightModel stackLight);
    Task<bool> UpdateStackLightConfigByStackId(StackLightModel stackLight);
    Task<IEnumerable<BoxesStackLightExt>> GetAllWithLight();

    Task<IEnumerable<StackStructure>> GetStructure();
    Task<bool> UpdateStructure(List<StackStructure> structure);

    Task<bool> CreateHardcodeFakeStructure();
    Task<bool> CreateFakeStructure(int countStacks, List<int> availableSizesHeight, int maxHeight);
    /// <summary>
    /// This overload also takes width sizes and a width limit; the other one constrains height
    /// only.
    /// </summary>
    Task<bool> CreateFakeStructure(int countStacks, List<int> availableSizesHeight, List<int> availableSizesWidth, int maxHeight, int maxWidth);

    Task<SimplifiedStructure> GetSimplifiedStructure();
}
