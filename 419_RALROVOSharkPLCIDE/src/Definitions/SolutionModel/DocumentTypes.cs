namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    /// <summary>
    /// Item type names of the solution document (written from its callers, the device
    /// prototype properties registered with <c>[Definition(DocumentTypes.Device)]</c> beside the
    /// device properties registered under "device").
    /// </summary>
    public static class DocumentTypes
    {
        public const string Device = "device";
    }
}
