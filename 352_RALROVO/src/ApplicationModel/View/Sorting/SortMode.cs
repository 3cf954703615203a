namespace RALROVO.ApplicationModel.View.Sorting
{
    /// <summary>How a data grid column sorts.</summary>
    public enum SortMode
    {
        None,
        Ascending,
        Descending,
    }
}
