namespace RALROVO.ApplicationModel.Infrastructure
{
    public enum ToolViewDock
    {
        /// <summary>
        /// The following members count up from 0, so Center is 4. Reordering them changes their
        /// numeric values.
        /// </summary>
        Left = 0,
        Top,
        Right,
        Bottom,
        Center,
        Document
    }
}
