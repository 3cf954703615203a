namespace RALROVO.ApplicationModel
{
    /// <summary>
    /// Marks a view model (issue 17): the application model's marker (RALROVO.AppCore, 352), which
    /// the diagrams' views (node, port, link, object views) are. RALROVO.AppCore does not build yet,
    /// so the diagrams hold this copy; it goes when they reference RALROVO.AppCore.
    /// </summary>
    public interface IViewModel
    {
    }
}
