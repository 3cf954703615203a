namespace RALROVO.ApplicationModel.Presentation
{
    /// <summary>Kinds of view models whose views get their settings attached by the presentation.</summary>
    public static class AttachedPropertyProvider
    {
        /// <summary>A property view whose own commands are bound on its view element.</summary>
        public interface ILocallyCommandable : RALROVO.ApplicationModel.ILocallyCommandable
        {
        }
    }
}
