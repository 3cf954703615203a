namespace RALROVO.ApplicationModel.View.Filtering
{
    /// <summary>
    /// A tree item the tree-structure filter can walk (through its parent) and mark.
    /// </summary>
    public interface ITreeStructureFilterItem<out T> : IChild<T>
    {
        TreeStructureFilterItemFlags Flags { get; set; }
    }
}
