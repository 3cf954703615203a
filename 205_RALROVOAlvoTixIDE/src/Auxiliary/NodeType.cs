namespace RALROVO.AlvoTix.IDE.Auxiliary
{
    /// <summary>
    /// What a node of the solution tree stands for, and so which editor it opens.
    /// </summary>
    public enum NodeType
    {
        Solution,
        Project,
        FUPLA,
        HW,
        Variables
    }
}
