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
        Document,
        /// <summary>
        /// (419's object list): a tool pane the layout leaves to the docking manager, in
        /// no side pane; appended, so the members above keep their values.
        /// </summary>
        Anchorable,
        /// <summary>
        /// (371's alarm view): the top of the right side; the shell has one right pane.
        /// </summary>
        RightTop = Right
    }
}
