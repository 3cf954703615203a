namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// Undefined is the default value of this enum.
    /// </summary>
    public enum HmiTemplateType
    {
        Undefined,
        FunctionBlock,
        Program,
        PLC,
        Terminal,
        UserDataset
    }
}
