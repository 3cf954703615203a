/*
 * Validates a controller before deployment: it checks its task definitions against fixed rules and
 * hardware capability limits, and checks the library status of its Data-role devices. The class
 * also holds the string keys that name deploy and upload steps. CheckTaskImpl and
 * CheckHwPrototypesImpl carry Task attributes that pair their own step key with
 * DeployControllerTask. Neither throws on a problem: each reports through EmitError or EmitWarning
 * and sets the shared param.ContainsError flag. CheckTaskImpl fills a three-slot count array
 * (freewheeling, cyclic, event) and passes it to CheckTaskCombinationsCount, which compares the
 * counts and their sums with capability limits.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Logging;

using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;

using RALROVO.SharkPLC.Compiler.Compilation;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.ApplicationSuite;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.DeviceModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public static partial class DeployTask
    {
        /// <summary>
        /// Namespaced identifiers for the deploy and upload steps. In this part of the class,
        /// DeployCheckTasks, DeployCheckHwPrototypes and DeployControllerTask are used as arguments
        /// of Task attributes.
        /// </summary>
        public const string DeployControllersTask = "RALROVO.SharkPLC.IDE.Definitions.DeployControllersTask";
        public const string DeployControllerTask = "RALROVO.SharkPLC.IDE.Definitions.DeployControllerTask";
        public const string DeployCheckHwPrototypes = "RALROVO.SharkPLC.IDE.Definitions.DeployTask.CheckHwPrototypes";
        public const string DeployCheckTasks = "RALROVO.SharkPLC.IDE.Definitions.DeployTask.CheckTasks";
        public const string DeployNonSpecificCheck = "RALROVO.SharkPLC.IDE.Definitions.DeployTask.NonSpecificCheck";
        public const string DeployCheckComplete = "RALROVO.SharkPLC.IDE.Definitions.DeployTask.CheckComplete";
        public const string DeployCheckMappingAfterProjects = "RALROVO.SharkPLC.IDE.Definitions.DeployTask.CheckMapping";
        public const string DeployNonSpecificCheckAfterProjects = "RALROVO.SharkPLC.IDE.Definitions.DeployTask.NonSpecificCheckAfterProjects";
        public const string DeployCollectProjects = "RALROVO.SharkPLC.IDE.Definitions.DeployTask.CollectProjects";
        public const string DeploySerializeProjectCollection = "RALROVO.SharkPLC.IDE.Definitions.DeployTask.SerializeProjectCollection";
        public const string DeployGenerateTransform = "RALROVO.SharkPLC.IDE.Definitions.DeployTask.GenerateTransform";
        public const string DeployRecompileCode = "RALROVO.SharkPLC.IDE.Definitions.DeployTask.RecompileCode";
        public const string DeployGenerateEntryPoints = "RALROVO.SharkPLC.IDE.Definitions.DeployTask.DeployGenerateEntryPoints";
        public const string DeployGeneratePersistentGuidMap = "RALROVO.SharkPLC.IDE.Definitions.DeployTask.GeneratePersistentGuidMap";
        public const string DeployGenerateCommUidMap = "RALROVO.SharkPLC.IDE.Definitions.DeployTask.GenerateCommUidMap";
        public const string DeployPrepareHwGeneration = "RALROVO.SharkPLC.IDE.Definitions.DeployTask.PrepareHwGeneration";
        public const string DeployHwGeneration = "RALROVO.SharkPLC.IDE.Definitions.DeployTask.HwGeneration";
        public const string DeployHwGenerationFinished = "RALROVO.SharkPLC.IDE.Definitions.DeployTask.HwGenerationFinished";
        public const string DeployPrepareMetadata = "RALROVO.SharkPLC.IDE.Definitions.DeployTask.PrepareMetadata";
        public const string DeployPrepareMetadata2 = "RALROVO.SharkPLC.IDE.Definitions.DeployTask.PrepareMetadata2";
        public const string DeploySetupImage = "RALROVO.SharkPLC.IDE.Definitions.DeployTask.SetupImage";
        public const string DeploySetupImage2 = "RALROVO.SharkPLC.IDE.Definitions.DeployTask.SetupImage2";
        public const string DeployConfigureImageForPlatform = "RALROVO.SharkPLC.IDE.Definitions.DeployTask.ConfigureImageForPlatform";
        public const string DeployPostSetupImage = "RALROVO.SharkPLC.IDE.Definitions.DeployTask.PostSetupImage";
        public const string DeployExports = "RALROVO.SharkPLC.IDE.Definitions.DeployTask.DeployExports";
        public const string DeployPreGenerateRcExportFile = "RALROVO.SharkPLC.IDE.Definitions.DeployTask.DeployPreGenerateRcExportFile";
        public const string DeployPrepareHmi = "RALROVO.SharkPLC.IDE.Definitions.DeployTask.PrepareHmi";
        public const string DeployImageStatistics = "RALROVO.SharkPLC.IDE.Definitions.DeployTask.ImageStatistics";
        public const string DeployControllersSetupImageTask = "RALROVO.SharkPLC.IDE.Definitions.DeployControllersTask.SetupImage";
        /// <summary>
        /// Unlike its neighbours this key is private, so only code inside DeployTask can name it.
        /// </summary>
        private const string DeployControllersFinishedTask = "RALROVO.SharkPLC.IDE.Definitions.DeployControllersTask.Finished";
        public const string UploadAllDevicesTask = "RALROVO.SharkPLC.IDE.Definitions.UploadAllDevicesTask";
        public const string UploadDeviceInitializeTask = "RALROVO.SharkPLC.IDE.Definitions.UploadDeviceInitializeTask";
        public const string UploadControllerTask = "RALROVO.SharkPLC.IDE.Definitions.UploadController";
        public const string UploadControllerNonImageTask = "RALROVO.SharkPLC.IDE.Definitions.UploadControllerNonImage";
        public const string UploadImageCheck = "RALROVO.SharkPLC.IDE.Definitions.UploadImageCheck";
        public const string UploadImage = "RALROVO.SharkPLC.IDE.Definitions.UploadImage";
        public const string UploadImageFinishedForAllControllersTask = "RALROVO.SharkPLC.IDE.Definitions.UploadAllDevicesTask.FinishedForAllControllers";
        public const string UploadImageFinishedForAllTask = "RALROVO.SharkPLC.IDE.Definitions.UploadAllDevicesTask.FinishedForAll";
        /// <summary>
        /// Short keys in a different style from the namespaced task identifiers above.
        /// </summary>
        public const string HwResource_GeneralRamUsage = "generalRam";
        public const string HwResource_VariableRamUsage = "variableRam";
        public const string HwResource_VariableCount = "variableCount";
        public const string HwResource_HwAllocationPointsMessage = "hwAllocationPointsMessage";
        public const string HwResource_HwAllocationPointsCount = "hwAllocationPointsCount";
        public const string DeployTerminalsTask = "RALROVO.SharkPLC.IDE.Definitions.DeployTerminalsTask";
        public const string DeployTerminalInitializeTask = "RALROVO.SharkPLC.IDE.Definitions.DeployTerminalInitializeTask";
        public const string DeployTerminalCheckTask = "RALROVO.SharkPLC.IDE.Definitions.DeployTerminalCheckTask";
        public const string DeployTerminalTask = "RALROVO.SharkPLC.IDE.Definitions.DeployTerminalTask";
        public const string UploadTerminalsTask = "RALROVO.SharkPLC.IDE.Definitions.UploadTerminals";
        public const string UploadTerminalSingleTask = "RALROVO.SharkPLC.IDE.Definitions.UploadTerminalSingle";
        public const string UploadTerminalImage = "RALROVO.SharkPLC.IDE.Definitions.UploadTerminalImage";

        /// <summary>
        /// Expects taskCountByType in the layout CheckTaskImpl builds: index 0 freewheeling, 1
        /// cyclic, 2 event, counting only normal-operation tasks. Each of the seven limits is read
        /// with a default of -1, and -1 means the capability is absent and that check is skipped.
        /// All checks run and their errors add up. Example: 2 freewheeling and 3 cyclic tasks pass
        /// separate limits of 4 each, but a freewheeling_cyclic limit of 4 fails because 2 + 3 = 5
        /// &gt; 4.
        /// </summary>
        private static void CheckTaskCombinationsCount(DeployTaskParameters param, ControllerHwCapabilities hwCaps, int[] taskCountByType)
        {
            // number of freewheeling task
            int count = hwCaps.TryGetValue<int>("capabilities.execute.tasks.item.id=freewheeling.maxcount", -1);
            // The guard is "> -1", so a limit of 0 is enforced: a single freewheeling task is then
            // an error.
            if (count > -1 && taskCountByType[0] > count)
            {
                EmitError(param.Controller, null, GT._("Freewheeling task count ({0}) exceeded limit for target controller ({1})").Format(taskCountByType[0], count));
                param.ContainsError = true;
            }

            // number of cyclic task
            count = hwCaps.TryGetValue<int>("capabilities.execute.tasks.item.id=cyclic.maxcount", -1);
            if (count > -1 && taskCountByType[1] > count)
            {
                EmitError(param.Controller, null, GT._("Cyclic task count ({0}) exceeded limit for target controller ({1})").Format(taskCountByType[1], count));
                param.ContainsError = true;
            }

            // number of event task
            count = hwCaps.TryGetValue<int>("capabilities.execute.tasks.item.id=event.maxcount", -1);
            if (count > -1 && taskCountByType[2] > count)
            {
                EmitError(param.Controller, null, GT._("Event task count ({0}) exceeded limit for target controller ({1})").Format(taskCountByType[2], count));
                param.ContainsError = true;
            }

            // sum of freewheeling and cyclic task
            count = hwCaps.TryGetValue<int>("capabilities.execute.tasks.item.id=freewheeling_cyclic.maxcount", -1);
            // Combined limits are checked independently of the single-kind limits above, so one
            // task set can produce several errors.
            if (count > -1 && taskCountByType[0] + taskCountByType[1] > count)
            {
                EmitError(param.Controller, null, GT._("Freewheeling task count ({0}) plus cyclic task count ({1}) exceeded limit for target controller ({2})").Format(taskCountByType[0], taskCountByType[1], count));
                param.ContainsError = true;
            }

            // sum of freewheeling and event task
            count = hwCaps.TryGetValue<int>("capabilities.execute.tasks.item.id=freewheeling_event.maxcount", -1);
            if (count > -1 && taskCountByType[0] + taskCountByType[2] > count)
            {
                EmitError(param.Controller, null, GT._("Freewheeling task count ({0}) plus event task count ({1}) exceeded limit for target controller ({2})").Format(taskCountByType[0], taskCountByType[2], count));
                param.ContainsError = true;
            }

            // sum of cyclic and event task
            count = hwCaps.TryGetValue<int>("capabilities.execute.tasks.item.id=cyclic_event.maxcount", -1);
            if (count > -1 && taskCountByType[1] + taskCountByType[2] > count)
            {
                EmitError(param.Controller, null, GT._("Cyclic task count ({0}) plus event task count ({1}) exceeded limit for target controller ({2})").Format(taskCountByType[1], taskCountByType[2], count));
                param.ContainsError = true;
            }

            // sum of freewheeling, cyclic and event task
            count = hwCaps.TryGetValue<int>("capabilities.execute.tasks.item.id=freewheeling_cyclic_event.maxcount", -1);
            if (count > -1 && taskCountByType[0] + taskCountByType[1] + taskCountByType[2] > count)
            {
                EmitError(param.Controller, null, GT._("Total task count ({0}) exceeded limit for target controller ({1})").Format(taskCountByType[0] + taskCountByType[1] + taskCountByType[2], count));
                param.ContainsError = true;
            }
        }

        /// <summary>
        /// Runs every check without returning early, so one pass reports all problems. The step
        /// ends as Completed even when errors were found, and the failure is carried only by
        /// param.ContainsError.
        /// </summary>
        [Task(DeployCheckTasks, DeployControllerTask)]
        private static void CheckTaskImpl(DeployTaskParameters param)
        {
            EmitPhase(param.Controller, GT._("Checking tasks definitions"));

            // Materialized once because the definitions are enumerated many times below.
            var taskDefinitions = ControllerProperties.TaskDefinition.Get(param.Controller).ToArray();

            // 1) count of tasks
            if (taskDefinitions.Length == 0)
            {
                // Setting the error does not stop the method. With an empty array the checks below
                // find nothing more to report.
                EmitError(param.Controller, null, GT._("No tasks defined for the controller").Format());
                param.ContainsError = true;
            }

            // 2) duplicate task names
            if (taskDefinitions.Select(t => t.Name).Distinct().Count() != taskDefinitions.Count())
            {
                // The message names the controller, not the duplicated task. Example: names A, B,
                // A give 2 distinct names against 3 tasks.
                EmitError(param.Controller, null, GT._("Duplicate task names found in the controller {0}").Format(param.Controller.GetName()));
                param.ContainsError = true;
            }

            // 3) limit task count
            var hwCaps = ControllerProperties.HwCapabilities.Get(param.Controller);
            var platform = hwCaps.TryGetValue<string>("capabilities.platform.name", "Unknown");
            // A default of -1 means no overall limit. Only NormalOperationTask entries are counted
            // against it, so shutdown tasks never use up this limit.
            int maxTasks = hwCaps.TryGetValue<int>("capabilities.execute.tasks.maxcount", -1);
            if (maxTasks > -1)
            {
                if (taskDefinitions.Count(t => t.Category == TaskCategory.NormalOperationTask) > maxTasks)
                {
                    EmitError(param.Controller, null, GT._("Task count ({0}) on platform '{1}' exceeded the device limit ({2})").Format(taskDefinitions.Length, platform, maxTasks));
                    param.ContainsError = true;
                }
            }

            // count of task types
            var taskCountByType = new int[3] { 0, 0, 0 };

            // 4) count of category normal and shutdown (other categories are not yet supported)
            foreach (var scEach in taskDefinitions.GroupBy(x => x.Category))
            {
                // Categories not listed in the switch, such as NormalOperationTask, pass without a
                // message.
                switch (scEach.Key)
                {
                    case TaskCategory.Shutdown:
                        // More than one shutdown task is a warning, not an error, so deployment is
                        // not blocked.
                        if (scEach.Count() > 1)
                        {
                            EmitWarning(param.Controller, null, GT._("More than one task with category {0} defined. Only first will be used.").Format(scEach.Key));
                        }
                        break;
                    // Startup and Suspend share one branch, and any number of such tasks, even
                    // one, sets the error.
                    case TaskCategory.Startup:
                    case TaskCategory.Suspend:
                        {
                            EmitError(param.Controller, null, GT._("Task category {0} is not supported at the moment").Format(scEach.Key));
                            param.ContainsError = true;
                            break;
                        }
                }
            }

            // different task count types
            foreach (var each in taskDefinitions)
            {
                // Only normal-operation tasks are counted by type. A task whose parameters are
                // none of the three kinds adds to no slot.
                if (each.Category == TaskCategory.NormalOperationTask)
                {
                    if (each.Parameters is TaskFreewheelingParameters)
                    {
                        taskCountByType[0]++;
                    }
                    else if (each.Parameters is TaskCyclicParameters)
                    {
                        taskCountByType[1]++;
                    }
                    else if (each.Parameters is TaskEventParameters)
                    {
                        taskCountByType[2]++;
                    }
                }

                // 5) duplicate program names
                if (each.ProgramsToRun.Distinct().Count() != each.ProgramsToRun.Count())
                {
                    // Example: programs [P1, P1] give 1 distinct against 2 entries.
                    EmitError(param.Controller, null, GT._("Duplicate program names found in task {0}").Format(each.Name));
                    param.ContainsError = true;
                }
                // 6) no programs
                if (each.ProgramsToRun.Count == 0)
                {
                    // An empty program list reaches this check and not the duplicate check, since
                    // 0 distinct equals 0 entries.
                    EmitError(param.Controller, null, GT._("There are no associated programs to run for task {0}").Format(each.Name));
                    param.ContainsError = true;
                }

                // The event-task checks apply whatever the category. The category itself is
                // checked separately at the end of this block.
                if (each.Parameters is TaskEventParameters p)
                {
                    // 7) trigger variables must be defined
                    if (p.Variables != null && p.Variables.Count > 0)
                    {
                        // 8) trigger condition constraint
                        if (p.TriggerCondition != EventTaskTriggerCondition.EdgeBoth && p.Variables.Count > 1)
                        {
                            // Only EdgeBoth allows several trigger variables. When this error
                            // fires, the capability limit in the else branch is not checked for
                            // this task.
                            EmitError(param.Controller, null, GT._("Event task ({0}) with more than one variable is not allowed for trigger condition {1}").Format(each.Name, p.TriggerCondition.GetLocalized()));
                            param.ContainsError = true;
                        }
                        else
                        {
                            // 9) variable count constraint
                            int maxEventVariables = hwCaps.TryGetValue<int>("capabilities.execute.tasks.item.id=event.maxeventvariables", -1);
                            // Falls back from the event-specific key to the general key, which
                            // defaults to 1. Example: with neither key set, an EdgeBoth task with
                            // 2 variables fails because 2 > 1.
                            if (maxEventVariables == -1)
                                maxEventVariables = hwCaps.TryGetValue<int>("capabilities.execute.tasks.maxeventvariables", 1);
                            // 255 is a hard cap that applies even when the capability allows more.
                            if (p.Variables.Count > maxEventVariables || p.Variables.Count > 255)
                            {
                                EmitError(param.Controller, null, GT._("Trigger variable count for event task ({0}) exceeded limit for target controller ({1}). Platform: {2}").Format(each.Name, maxEventVariables, platform));
                                param.ContainsError = true;
                            }
                        }
                    }
                    else
                    {
                        EmitError(param.Controller, null, GT._("Trigger variable for event task ({0}) is not defined").Format(each.Name));
                        param.ContainsError = true;
                    }

                    // An event task in another category is counted in no slot and is reported
                    // here.
                    if (each.Category != TaskCategory.NormalOperationTask)
                    {
                        // 11) bad category for event task
                        EmitError(param.Controller, null, GT._("Event task ({0}) has invalid category. Only NormalOperation is valid.").Format(each.Name));
                        param.ContainsError = true;
                    }
                }
            }

            // Runs after the loop so that the counts for all tasks are complete.
            CheckTaskCombinationsCount(param, hwCaps, taskCountByType);

            // 12) only event task with mapped variables
            if (taskDefinitions.All(x => x.Category == TaskCategory.NormalOperationTask && x.Parameters is TaskEventParameters))
            {
                // Reached only when every task is a normal-operation event task. For an empty task
                // array, All is true, workingArr is empty, the loop never runs and no error
                // follows. Trigger variables are reduced to lowercased escaped full names, and
                // tasks with a null variable list are skipped.
                var workingArr = taskDefinitions.Where(x => (x.Parameters as TaskEventParameters).Variables != null).SelectMany(x => ((x.Parameters as TaskEventParameters).Variables)).Select(x => (x.FullNameIdentifier).OptEscapedValue.ToLowerInvariant()).ToArray();
                // mapping, check validity
                var datapoints = Flatten<object>(param.Controller.Children, x => (x as Item).Children).WhereIsItem("datapoint");
                // Gathers mapping entries from every datapoint found under the controller's child
                // tree and lowercases them, so the comparison with trigger variables ignores case.
                string[] datapointReferencesMapping = datapoints.Where(x => DataPointProperties.MappingDefinition.Get(x) != null).SelectMany(x => DataPointProperties.MappingDefinition.Get(x)).Select(x => x.ToLowerInvariant()).ToArray();
                bool isOk = false;
                // The loop stops at the first trigger variable that equals any mapping entry. isOk
                // becoming true means such a match exists.
                for (int i = 0; i < workingArr.Length && !isOk; i++)
                {
                    isOk = datapointReferencesMapping.Any(x => x == workingArr[i]);
                }
                // A true isOk is the error case: all tasks are event tasks and at least one of
                // their trigger variables is mapped to a datapoint.
                if (isOk == true)
                {
                    // error
                    EmitError(param.Controller, new Item[] { }, GT._("Only event task(s) with variables mapped to datapoints is not allowed. Please add at least one freewheeling or cyclic task."));
                    param.ContainsError = true;
                }
            }

            // Set unconditionally, so the task runner sees completion even after errors.
            TaskInstance.Current.OperationResult = TaskOperationResult.Completed;
        }

        /// <summary>
        /// Creates the list only on first use. The ref parameter lets the caller's null variable
        /// receive the new list, so a list that stays null means no device had that status.
        /// </summary>
        private static void AddDeviceToList(ref List<Item> deviceList, Item device)
        {
            if (deviceList == null)
            {
                deviceList = new List<Item>();
            }

            deviceList.Add(device);
        }

        [Task(DeployCheckHwPrototypes, true, DeployControllerTask)]
        public static void CheckHwPrototypesImpl(DeployTaskParameters deployParams)
        {
            // If any earlier step already set ContainsError, no device is inspected and no warning
            // is reported.
            if (deployParams.ContainsError)
            {
                return;
            }

            var controller = deployParams.Controller;
            List<Item> deprecatedDevices = null;
            List<Item> deletedDevices = null;
            // Only devices in the Data role are inspected. Devices in other roles are
            // never reported as obsolete or unsupported.
            foreach (var device in controller.Descendants().WhereIsItem("device").Where(x => DeviceProperties.DeviceRoleProperty.Get(x) == DeviceRole.Data).OfType<Item>())
            {
                // Obsolete devices collect warnings and Unsupported devices collect errors. Every
                // other status is ignored.
                var status = DevicePrototypeProperties.StatusProperty.Get(device);
                switch (status)
                {
                    case LibraryElementStatus.Obsolete:
                        AddDeviceToList(ref deprecatedDevices, device);
                        break;

                    case LibraryElementStatus.Unsupported:
                        AddDeviceToList(ref deletedDevices, device);
                        break;
                    default:
                        break;
                }
            }

            if (deletedDevices != null)
            {
                // Only unsupported devices block deployment. The flag is set once, before one
                // error per device is emitted.
                deployParams.ContainsError = true;
                foreach (var device in deletedDevices)
                {
                    EmitError(controller, null, GT._("Unsupported HW device \"{0}\" is used. This device must be manually replaced by a suitable device from the current HW library.").Format(device.GetName()));
                }
            }

            if (deprecatedDevices != null)
            {
                // Obsolete devices produce only warnings and never set ContainsError.
                foreach (var device in deprecatedDevices)
                {
                    EmitWarning(controller, null, GT._("Obsolete HW device \"{0}\" is used. This device should be manually replaced by a suitable device from the current HW library.").Format(device.GetName()));
                }
            }
        }
    }
}
