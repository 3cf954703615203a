namespace RALROVO.ApplicationModel
{
    /// <summary>
    /// Marks a view model: an object the views are made for (the IDE's row and cell views
    /// implement it without members).
    /// </summary>
    public interface IViewModel
    {
    }
}
