namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.ApplicationModel.Infrastructure;

    /// <summary>
    /// Задача по настройки параметров контроллера
    /// </summary>
    public static class FentevoIfgSetControllerParametersTask
    {
        #region Platform configuration task

        /// <summary>
        /// Задача по настройки параметров для аппаратной платформы контроллера
        /// </summary>
        /// <param name="param">Параметры выполнения операций</param>
        [Task("RALROVO.SharkPLC.IDE.Definitions.Task.SetControllerParameters.PlatformConfiguration", "RALROVO.SharkPLC.IDE.Definitions.Task.SetControllerParameters.ConstructBaseConfiguration", 11)]
        private static void PlatformConfiguration(SetParametersTaskParams param)
        {
            // Outcome depends only on errors flagged by earlier steps. This step fails if any of
            // them set ContainsError.
            TaskInstance.Current.OperationResult = param.ContainsError ? TaskOperationResult.Failed : TaskOperationResult.Completed;
            // Set-parameters step reports 99, not 100, so the job does not show as finished at
            // this step.
            TaskInstance.Current.CompletionStatus = 99;
        }

        #endregion
    }

    /// <summary>
    /// Задача по чтению параметров контроллера
    /// </summary>
    public static class FentevoIfgGetControllerParametersTask
    {
        #region Platform configuration task

        /// <summary>
        /// Задача по чтению параметров контроллера
        /// </summary>
        /// <param name="param">Параметры выполнения операций</param>
        [Task("RALROVO.SharkPLC.IDE.Definitions.Task.GetControllerParameters.ProcessPlatformConfiguration", "RALROVO.SharkPLC.IDE.Definitions.Task.GetControllerParameters.ProcessBaseConfiguration", 11)]
        private static void ProcessPlatformConfiguration(GetParametersTaskParams param)
        {
            // Outcome depends only on errors flagged by earlier steps. Reading parameters fails if
            // any of them set ContainsError.
            TaskInstance.Current.OperationResult = param.ContainsError ? TaskOperationResult.Failed : TaskOperationResult.Completed;
            // Read-parameters step reports 100, marking the read job complete at this step.
            TaskInstance.Current.CompletionStatus = 100;
        }

        #endregion
    }
}
