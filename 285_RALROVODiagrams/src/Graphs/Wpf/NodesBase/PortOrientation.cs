namespace RALROVO.Diagrams.Graphs.Wpf.NodesBase
{
    public enum PortOrientation
    {
        /// <summary>
        /// Values are fixed explicitly, so reordering members does not change them.
        /// </summary>
        In = 0,
        Out = 1,
    }
}
