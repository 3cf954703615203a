namespace RALROVO.Diagrams.Graphs.Wpf.NodesBase
{
    public enum PortOrientation
    {
        /// <summary>
        /// Values are fixed explicitly, so reordering members does not change them.
        /// </summary>
        In = 0,
        Out = 1,
        // The names the FBD editor (369) gives them: an input port sits on the node's
        // left side, an output port on its right ("en" Left, "eno" Right)
        Input = In,
        Output = Out,
        Left = In,
        Right = Out,
    }
}
