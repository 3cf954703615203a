/*
 * Deploy-pipeline steps for one controller, registered through Task attributes and sharing a
 * DeployTaskParameters object. They collect the modules and libraries that datapoint
 * transformations come from and remove duplicates from that list. They build the image's task
 * section from the controller's task definitions, then report image size, RAM use, variable counts
 * and dynamic serial port numbers. param.ContainsError carries failures from step to step: most
 * steps do nothing once it is set, and several steps set it themselves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using static RALROVO.Core.Gettext.GT;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public static partial class DeployTask
    {
        [Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.CollectProjects", "RALROVO.SharkPLC.IDE.Definitions.DeployTask.CheckComplete")]
        static IEnumerable<Tuple<object, CompoundTable>> CollectProjectsWithTransformations(DeployTaskParameters param)
        {
            // Only datapoints whose transform parameters are not the identity are kept. They are
            // grouped by those parameters, so each group key stands for one distinct
            // transformation setup.
            var dps = param.Controller
                           .Descendants()
                           .OfType<Item>()
                           .WhereIsItem( "datapoint" )
                           .Where( dp => !DataPointProperties.TransformParametersProperty.Get( dp ).IsIdentity )
                           .GroupBy( dp => DataPointProperties.TransformParametersProperty.Get( dp ) )
                           .ToArray();

            // An inner join on module name, so a group whose transformation module is not among
            // the ModuleOrigins adds nothing. Distinct uses the modules' default equality. An Item
            // module supplies its type manager's local symbol table, and any other origin is cast
            // to Library and wrapped in a CompoundTable built from its ModuleParts.
            IEnumerable<Tuple<object, CompoundTable>> result = dps
                                    .Join( TypeManager.Current.ModuleOrigins, items => items.Key.Transformation.ModuleName,
                                        module => CompilationProperties.ModuleNameProperty.Get( module ),
                                        ( items, module ) => module )
                                    .ToArray()
                                    .Distinct()
                                    .Select( module => module is Item
                                        ? Tuple.Create<object, CompoundTable>(module, CompilationProperties.TypeManagerProperty.Get( module ).LocalSymbolTable)
                                        : Tuple.Create<object, CompoundTable>(module, new CompoundTable(((Library)module).ModuleParts) ))
                                    .ToArray();

            // This runs after the result is built, so an unresolved transformation still flags an
            // error even when its module matched.
            foreach( var items in dps ) {
                // A null Element means the named transformation did not resolve in any loaded
                // project or library. The error is attached to every datapoint in the group.
                if (items.Key.Transformation.Element is null) {
                    EmitError(param.Controller, items.ToArray(), _(@"can't find the transformation '{0}' in loaded projects and libraries"), 
                        items.Key.Transformation.GetFullNamePlain());
                    param.ContainsError = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Removes duplicities from collection of projects
        /// </summary>
        [Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.SerializeProjectCollection", "RALROVO.SharkPLC.IDE.Definitions.DeployTask.CollectProjects")]
        static IEnumerable<Tuple<object, CompoundTable>> SerializeProjectCollection(DeployTaskParameters param, IEnumerable<Tuple<object, CompoundTable>> projects)
        {
            // Tuples count as equal when Item1 is the same object: == on object is a reference
            // comparison, and the CompoundTable is ignored. Of each set of equal tuples, Distinct
            // keeps the first one it meets.
            var comparer = EqualityComparerFactory.Create(
                ( Tuple<object, CompoundTable> x, Tuple<object, CompoundTable> y ) => x.Item1 == y.Item1,
                project => project.Item1.GetHashCode()
            );
            return projects.Distinct(comparer).ToArray();
        }

        /// <summary>
        /// Task used to emit image statistic messages and check for common mistakes. Schedule this task
        /// after the PostSetupImage task
        /// </summary>
        [Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.ImageStatistics", "RALROVO.SharkPLC.IDE.Definitions.DeployTask.PostSetupImage")]
        static void ImageStatisticsAndCheck(DeployTaskParameters param)
        {
            // Any exception raised while gathering statistics is reported as a warning, not an
            // error, so this step alone never fails the deploy.
            try
            {
                var controller = param.Controller;
                var hwCaps = ControllerProperties.HwCapabilities.Get( controller );

                EmitTrace( controller, SH.Format( _( @"Compilation statistics for '{0}'" ), controller.GetName() ) );
                // Statistics for an image that already failed are skipped. The header trace is
                // still emitted.
                if( param.ContainsError ) {
                    EmitTrace( controller, _( @"...skipping because of previous build errors" ) );
                    return;
                }

                var sb = new StringBuilder();
                sb.AppendLine( _( @"Resource usage and statistics:" ) );
                // This may set ContainsError, but the report is still traced afterwards.
                ReportImageStats( sb, param, hwCaps );

                var hwRes = ControllerProperties.HwResources.Get( param.Controller );
                ReportRamStats( sb, controller, hwRes, hwCaps );

                EmitTrace( controller, sb.ToString() );
            }
            catch( Exception ex ) {
                EmitWarning( param.Controller, null, SH.Format( _( @"Compilation statistics error: {0}" ), ex.ToString() ) );
            }
        }


        /// <summary>
        /// Size is measured by serializing the whole image into memory. 100_000 is only the
        /// stream's starting capacity, and the stream grows for larger images.
        /// </summary>
        static int GetImageSize( SharkExecutableImage image )
        {
            using( var stream = new MemoryStream( 100_000 ) ) {
                image.WriteToStream( stream, false );
                return (int)stream.Length;
            }
        }

        static void ReportImageStats( StringBuilder sb, DeployTaskParameters param, ControllerHwCapabilities hwCaps )
        {
            // The image is serialized here only to measure its size.
            int size = GetImageSize( param.Image ), varsCount = param.Image.VmImageSection.ParsedImage.Variables.Count;
            // If the capability is missing, the limit becomes 0, so any image with at least one
            // variable is rejected.
            int varsMax = (int)hwCaps.TryGetValue( "capabilities.memory.ram.maxvariables", 0 );

            if( varsCount > varsMax ) {
                param.ContainsError = true;
                EmitError( param.Controller, new Item[0], _( "Variable count too large, maximum count for the device is {0}, actual {1}" ), varsMax, varsCount );
            }

            // The same default applies here: with no program-size capability, imgMax is 0 and any
            // non-empty image raises "Image too large".
            int imgMax = (int)hwCaps.TryGetValue( "capabilities.memory.program.size", 0 );

            if( size > imgMax ) {
                param.ContainsError = true;
                EmitError( param.Controller, new Item[0], _( "Image too large, maximum size for the device is {0}" ), imgMax );
            }
            else {
                // A correction of 1.0 compares against the full program area. For example, size
                // 5000 with imgMax 20000 gives 25.0%.
                EmitStatsPercent( sb, param.Controller, _( @"Image occupies {0}% of the reserved area ({1} of {2} bytes)" ), size, imgMax, maxValueCorrection: 1.0 );
            }
        }

        /// <summary>
        /// Reports realValue as a percentage of maxValue after maxValue is scaled by
        /// maxValueCorrection. The default of 0.8 treats 80% of the area as the limit. A line is
        /// always appended to sb, and a warning is also emitted once the scaled limit is reached.
        /// </summary>
        public static void EmitStatsPercent( StringBuilder sb, Item controller, string formatString, double realValue, double maxValue, double maxValueCorrection = 0.8 )
        {
            // The corrected limit is rounded to whole units. A zero limit becomes 1 so the
            // division below stays finite. For example, max 0 with any correction gives 1, so 500
            // used reads as 50000%.
            maxValue = Math.Round( maxValue * maxValueCorrection );
            if( maxValue == 0.0 ) {
                maxValue = 1.0;
            }

            // Example: realValue 8000 against capacity 10000 with the default correction gives
            // maxValue 8000 and percent 100.0, which also triggers the warning below.
            var percent = Math.Round( 100 * realValue / maxValue, 1 );
            var line = SH.Format( formatString, percent, realValue, maxValue );
            sb.AppendLine( line );

            // The threshold is inclusive, so usage exactly equal to the corrected limit already
            // warns.
            if( realValue >= maxValue ) {
                EmitWarning( controller, null, line );
            }
        }

        static void ReportRamStats( StringBuilder sb, Item controller, ControllerHwResources hwRes, ControllerHwCapabilities hwCaps )
        {
            // RAM usage is the count of Ram resources under the variable-usage key, read under the
            // resources' lock. The limit uses the default 0.8 correction.
            EmitStatsPercent( sb, controller, _( @"Variables occupy {0}% of the reserved area ({1} of {2} bytes)" ),
                hwRes.GetResourcesUnderLock<double>( HwResourceType.Ram, HwResource_VariableRamUsage, res => res.Count ),
                hwCaps.TryGetValue( "capabilities.memory.ram.size", 0 ) );
            sb.AppendLine( SH.Format( _( @"Total variable count: {0}" ), hwRes.GetResourcesUnderLock<double>( HwResourceType.SystemResources, HwResource_VariableCount, res => res.Count ) ) );
        }
        
        /// <summary>
        /// Registered under the same task name as ImageStatisticsAndCheck. It emits one info
        /// message per device that has a serial port extension.
        /// </summary>
        [Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.ImageStatistics", "RALROVO.SharkPLC.IDE.Definitions.DeployTask.PostSetupImage")]
        static void ReportDynamicSerialPortsImpl(DeployTaskParameters param)
        {
            if (param.ContainsError) return;

            var specials = from x in param.Controller.Descendants()
                           where x.IsItem("device") && (DeviceProperties.DeviceExtension.Get(x) as SerialPortDeviceExtension) is not null
                           select (Item)x;

            foreach (var dynPort in specials)
            {
                var pl = (DeviceProperties.DeviceExtension.Get(dynPort) as SerialPortDeviceExtension)!;
                var mapping = SerialPortDeviceExtension.AssignedPortNumbersProperty.Get(pl);
                var names = SerialPortDeviceExtension.PortNamesProperty.Get(pl);
                // An empty PortNames string gives no split, so every port falls back to a COMn
                // label.
                var split = (names != "") ? names.Split(',') : null;

                // Devices with no assigned numbers produce no message.
                if (mapping.Length == 0) continue;

                var hint = new StringBuilder();
                hint.Append(_("Dynamic serial port mapping:"));

                for (int i = 0; i < mapping.Length; i++)
                {
                    // The header is already in hint, so this inserts a newline before every entry.
                    if (hint.Length > 0) hint.Append("\n");
                    // Names are matched to numbers by position. With names "A, B" and mapping
                    // [3,5,7], the output is Port "A" → 3, Port "B" → 5, then Port "COM3" → 7.
                    if (split is not null && i < split.Length)
                        hint.Append($"Port \"{split[i].Trim()}\" has assigned number {mapping[i]}");
                    else
                        hint.Append($"Port \"COM{i + 1}\" has assigned number {mapping[i]}");
                }
                EmitInfo(param.Controller, new[] { dynPort }, hint.ToString());
            }
        }

        /// <summary>
        /// This step only marks its task instance as completed.
        /// </summary>
        [ Task( "RALROVO.SharkPLC.IDE.Definitions.DeployTask.PrepareHmi", true, "RALROVO.SharkPLC.IDE.Definitions.DeployTask.RecompileCode" ) ]
        static void PrepareHmiImpl( DeployTaskParameters param )
        {
            TaskInstance.Current.OperationResult = TaskOperationResult.Completed;
        }

        /// <summary>
        /// Depth-first and post-order: the flattened descendants of all elements come first,
        /// followed by e itself. Recursion stops where f returns an empty sequence.
        /// </summary>
        public static IEnumerable<T> Flatten<T>( this IEnumerable<T> e, Func<T, IEnumerable<T>> f ) => e.SelectMany( c => Flatten( f( c ), f ) ).Concat( e );


        [Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.SetupImage", true, "RALROVO.SharkPLC.IDE.Definitions.DeployTask.RecompileCode")]
        static void SetupTasks(DeployTaskParameters param)
        {
            if (param.ContainsError)
                return;

            EmitPhase(param.Controller, _(@"Tasks setup"));
            try
            {
                // This replaces any existing task section, so the tasks are rebuilt from scratch
                // on every run.
                param.Image.TasksSection = new TasksSection(param.Image, 2ul);

                ControllerTaskDefinition[] taskArray = ControllerProperties.TaskDefinition.Get(param.Controller).ToArray();
                var hwCaps = ControllerProperties.HwCapabilities.Get(param.Controller);
                var maxTaskCount = (int)hwCaps.TryGetValue("capabilities.execute.tasks.maxcount", 0);
                var modelId = (string)hwCaps.TryGetValue("capabilities.platform.name", "Unknown");
                // Each controller task definition becomes one image task, and its type is chosen
                // by the class of its Parameters.
                foreach (ControllerTaskDefinition task in taskArray)
                {
                    RALROVO.SharkPLC.ExecutableImage.Task imageTask = null;
                    if (task.Parameters is TaskFreewheelingParameters)
                    {
                        // The sleep ratio is truncated to a byte by the cast.
                        double sleepRatio = ((TaskFreewheelingParameters)task.Parameters).SleepRatio;
                        imageTask = new FreewheelingTask(param.Image, task.Id, task.Priority, task.Category, (byte)sleepRatio);
                    }
                    else if (task.Parameters is TaskCyclicParameters)
                    {
                        TimeSpan period = ((TaskCyclicParameters)task.Parameters).Period;
                        imageTask = new CyclicTask(param.Image, task.Id, task.Priority, task.Category, period);
                    }
                    else if (task.Parameters is TaskEventParameters parameters)
                    {
                        // Every watched variable gets its escaped full name and the task's single
                        // shared trigger condition.
                        var variables = new EventTaskVariableDefinition[parameters.Variables.Count];

                        for (int i = 0; i < parameters.Variables.Count; i++)
                        {
                            variables[i].FqName = parameters.Variables[i].FullNameEscaped;
                            variables[i].TriggerCondition = parameters.TriggerCondition;
                        }
                        imageTask = new EventTaskV2(param.Image, task.Id, task.Priority, task.Category, variables);
                    }
                    // A task whose parameters match none of the three kinds is skipped without a
                    // message.
                    if (imageTask is null)
                    {
                        continue;
                    }
                    imageTask.Execs.AddRange(
                        task.ProgramsToRun
                            .Select(x =>
                            {
                                // A program is accepted only if the image's UID mapper knows its
                                // fully qualified name, built as module.name. A missing name
                                // returns the default 0u. That is reported, and an empty
                                // placeholder is returned, which the Where clause then drops.
                                var moduleId = CanonicalIdentifier.Create(x.ModuleName);
                                var fqName = moduleId.OptEscapedValue + "." + x.FullNameEscaped;
                                if (param.Image.UidMapper.GetUidByFqName(fqName, 0u) == 0u)
                                {
                                    EmitError(param.Controller, null, _(@"Program with name '{0}.{1}' cannot be found on this PLC. Please try to re-add it."),
                                        moduleId.OptEscapedValue, ((IIdentifier)x.FullNameIdentifier).OptEscapedValue);
                                    param.ContainsError = true;
                                    return new ExecInfo("", ExecFlags.None);
                                }
                                return new ExecInfo(moduleId.OptEscapedValue + "." + x.FullNameEscaped, ExecFlags.None);
                            })
                            .Where(x => x.FqName != "")
                            .ToArray());

                    // The escaped braces keep {0} in the format for later. For a module escaped as
                    // M, the result is M.$HW_hidden$.${0}_transform$, so "f" gives
                    // M.$HW_hidden$.$f_transform$.
                    var modNameId = CanonicalIdentifier.Create( CompilationProperties.ModuleNameProperty.Get( param.Controller ) );
                    var transfNameFormat = String.Format( "{0}.${1}$.${{0}}_{2}$", 
                        modNameId.OptEscapedValue,
                        "HW_hidden",
                        "transform");

                    // Exec order is: the input transformation first, then the programs, then the
                    // output transformation, then the init transformation.
                    imageTask.Execs.Insert( 0, new ExecInfo( String.Format( transfNameFormat, "f" ), ExecFlags.InputTransformation ) );
                    imageTask.Execs.Add( new ExecInfo( String.Format( transfNameFormat, "r" ), ExecFlags.OutputTransformation ) );
                    imageTask.Execs.Add( new ExecInfo( String.Format( transfNameFormat, "init" ), ExecFlags.InitTransformation ) );
                    param.Image.TasksSection.AddTask(imageTask);
                }
            }
            catch (Exception ex)
            {
                // A failure here is reported as an error. The completion status below is still set
                // to 100.
                EmitError(param.Controller, null, _(@"Tasks setup error: {0}"), ex.ToString());
            }

            TaskInstance.Current.CompletionStatus = 100;
            return;
        }

        [ Task( "RALROVO.SharkPLC.IDE.Definitions.DeployTask.ConfigureImageForPlatform", true, "RALROVO.SharkPLC.IDE.Definitions.DeployTask.SetupImage2" ) ]
        static void PostSetupImageConfigureTiming( DeployTaskParameters param )
        {
            // This does nothing when earlier steps reported errors.
            if( !param.ContainsError ) {
                EmitPhase( param.Controller, _( "Configuring image timing parameters" ) );

                var hwCaps = ControllerProperties.HwCapabilities.Get( param.Controller );
                if( hwCaps is not null ) {
                    // The platform id defaults to "uplc" when the capability is absent, and it is
                    // lower-cased before use.
                    var pl = hwCaps.TryGetValue( "capabilities.platform.platformid", "uplc" ).ToLowerInvariant();
                }
            }
        }
    }
}
