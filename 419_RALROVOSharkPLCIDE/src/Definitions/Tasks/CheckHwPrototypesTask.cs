using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// (no part declares it; written from its caller, the solution-loaded handler, and the deploy's
    /// own check of the same name, 340's DeployTask.CheckHwPrototypesImpl): once a solution is loaded, the
    /// devices whose HW prototype is unsupported or obsolete (419's names for the deploy check's
    /// Deleted/Deprecated, as its texts say) are reported with the deploy check's texts and levels (error,
    /// warning). The deploy check looks only at devices in a NormalOperation role, which 419's DeviceRole lacks.
    /// </summary>
    public static class CheckHwPrototypesTask
    {
        public const string CheckHwPrototypesTaskKey = "RALROVO.SharkPLC.IDE.Definitions.Tasks.CheckHwPrototypesTask";

        [TaskBundle]
        public static readonly TaskBundleDefinition<TaskBundleParameters, SolutionDocument> CheckHwBundle
            = new TaskBundleDefinition<TaskBundleParameters, SolutionDocument>(CheckHwPrototypesTaskKey);

        [Task(CheckHwPrototypesTaskKey)]
        private static void CheckHwPrototypes(TaskBundleParameters param, SolutionDocument solution)
        {
            foreach (var device in solution.Descendants().WhereIsItem("device").OfType<Item>())
            {
                switch (DevicePrototypeProperties.StatusProperty.Get(device))
                {
                    case LibraryElementStatus.Unsupported:
                        CommonTaskHelpers.EmitError(device.GetName(), GT._("Unsupported HW device \"{0}\" is used. This device must be manually replaced by a suitable device from the current HW library."), device.GetName());
                        break;
                    case LibraryElementStatus.Obsolete:
                        CommonTaskHelpers.EmitWarning(device.GetName(), GT._("Obsolete HW device \"{0}\" is used. This device should be manually replaced by a suitable device from the current HW library."), device.GetName());
                        break;
                }
            }
            TaskInstance.Current.OperationResult = TaskOperationResult.Completed;
        }
    }
}
