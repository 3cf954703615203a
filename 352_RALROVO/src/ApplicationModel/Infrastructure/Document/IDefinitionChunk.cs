namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    /// <summary>
    /// A piece of an item type's definition (property definitions, command prototypes, grid
    /// parts, metadata), merged per category by the DefinitionManager.
    /// </summary>
    public interface IDefinitionChunk
    {
    }
}
