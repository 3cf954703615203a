namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// The deploy task ids the FenteVo module's setup-image tasks name, written from their callers: the
    /// build engine's (340) steps. The servers' step, which runs after every SetupImage task, is SetupImage2.
    /// </summary>
    internal static class TaskLabels
    {
        public const string RecompileCode = DeployTask.DeployRecompileCode;
        public const string SetupImage = DeployTask.DeploySetupImage;
        public const string SetupImageServers = DeployTask.DeploySetupImage2;
    }
}
