namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// The task names this module's steps take (Task.&lt;group&gt;.&lt;step&gt;), the keys of the HW tools'
    /// tasks they follow. Internal to the module: a public class Task here would hide System.Threading.Tasks.Task
    /// from the modules that import this namespace.
    /// </summary>
    internal static class Task
    {
        internal static class GetControllerParameters
        {
            public const string ProcessBaseConfiguration = GetControllerParametersTask.ProcessBaseConfigurationKey;
            public const string ProcessPlatformConfiguration = GetControllerParametersTask.ProcessPlatformConfigurationKey;
        }

        internal static class SetControllerParameters
        {
            public const string ConstructBaseConfiguration = SetControllerParametersTask.ConstructBaseConfigurationKey;
            public const string PlatformConfiguration = SetControllerParametersTask.PlatformConfigurationKey;
        }
    }
}
