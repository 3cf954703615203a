namespace RALROVO.AlvoTix.IDE.GadgetVisualDescriptors
{
    /// <summary>
    /// Which way a port passes values: into its box, out of it, or not known yet (a temporary or
    /// junction port, which takes the direction of the port at the link's other end). A
    /// stackable input takes several links, its first segment one grid cell long.
    /// </summary>
    public enum TerminalLogicalDirection
    {
        IN,
        OUT,
        UNKNOWN,
        STACKABLE_INPUT
    }
}
