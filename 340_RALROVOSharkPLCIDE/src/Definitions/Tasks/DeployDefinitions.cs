namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// Written from its callers (DeployTask.Check.Mapping's data point bindings and the transformation code
    /// DeployTask.CodeGen generates from them): the hardware variable of a data point is one ST identifier
    /// made of its channel, device and point names joined by dots, declared in the HW_hidden namespace;
    /// escaped ($...$, as the generated code writes "$" + unescaped name + ".transformation$") or not.
    /// </summary>
    public static class DeployDefinitions
    {
        public static string GetFqVariableNameU(params string[] names)
        {
            return string.Join(".", names);
        }

        public static string GetFqVariableName(params string[] names)
        {
            return "$" + GetFqVariableNameU(names) + "$";
        }
    }
}
