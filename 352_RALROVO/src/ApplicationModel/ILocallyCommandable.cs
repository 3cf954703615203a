namespace RALROVO.ApplicationModel
{
    /// <summary>
    /// A view model whose commands are bound on its own view element (not routed through the
    /// application's menus).
    /// </summary>
    public interface ILocallyCommandable : ICommandable
    {
    }
}
