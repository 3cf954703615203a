namespace RALROVO.SharkPLC.IDE.Definitions.CompilationModel
{
    /// <summary>
    /// Item type names the compilation properties are registered for (written from its
    /// caller, <see cref="CompilationProperties"/>: the solution's project, controller, code unit and
    /// deploy items, as the other property sets name them with <c>[Definition("project")]</c>…).
    /// </summary>
    public static class FragmentDefinitions
    {
        public const string PROJECT = "project";
        public const string CONTROLLER = "controller";
        public const string CODEUNIT = "codeunit";
        public const string DEPLOY = "deploy";
    }
}
