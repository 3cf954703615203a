/*
 * Defines the per-task scheduling parameters and task definitions stored with a controller, and
 * registers the controller's item properties. Parameter subclasses cover freewheeling, cyclic and
 * event-triggered tasks. Each one writes its fields as attributes in one shared XML namespace and
 * reads them back in ReadFrom. ControllerTaskDefinition nests one of these through
 * PropertySerializer, and the TaskDefinition property holds a sequence of such definitions.
 * ControllerProperties declares each property with its key, its default value and, where needed, a
 * factory delegate.
 */
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.IDE.Definitions.SettingsModel;
using System;
using System.Collections.Generic;
using PropertyDefinitions = RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitions;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    /// <summary>
    /// Abstract base for the parameter sets that a ControllerTaskDefinition can carry in its
    /// Parameters field; it adds no members of its own.
    /// </summary>
    public abstract class TaskParameters : Parameters
    {
        protected TaskParameters()
        {
        }
    }

    [Core.Persistence.Serialization.SerializationGuid("4084E7C1-8451-45bf-A5AC-AEB73E069BD3")]
    public class TaskFreewheelingParameters : TaskParameters
    {
        public double SleepRatio
        {
            get
            {
                return m_SleepRatio;
            }
            set
            {
                // Assigned through DoPropertyChange with the property's name, like the other
                // settable properties in these classes.
                this.DoPropertyChange(ref m_SleepRatio, nameof(SleepRatio), value);
            }
        }

        protected override void WriteTo( Core.Persistence.Serialization.IWriter writer)
        {
            // The attribute name "sleepRatio" must match the one ReadFrom reads back.
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "sleepRatio", SleepRatio);
        }

        protected override void ReadFrom( Core.Persistence.Serialization.IReader reader)
        {
            // The current value is the fallback, so a missing attribute leaves SleepRatio
            // unchanged.
            SleepRatio = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "sleepRatio", SleepRatio);
        }

        private double m_SleepRatio;
    }

    [Core.Persistence.Serialization.SerializationGuid("B81938D4-46CB-4ed8-822B-D17466A8EFF1")]
    public class TaskCyclicParameters : TaskParameters
    {
        public TimeSpan Period
        {
            get
            {
                return m_Period;
            }
            set
            {
                this.DoPropertyChange(ref m_Period, nameof(Period), value);
            }
        }

        protected override void WriteTo( Core.Persistence.Serialization.IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "period", Period);
        }

        protected override void ReadFrom( Core.Persistence.Serialization.IReader reader)
        {
            // A missing attribute keeps the current Period, as in the freewheeling case.
            Period = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "period", Period);
        }

        private TimeSpan m_Period;
    }

    [Core.Persistence.Serialization.SerializationGuid("D921BF5D-E323-434d-AD94-AE286DF0A36A")]
    public class TaskEventParameters : TaskParameters
    {
        /// <summary>
        /// Public, mutable list written under "variables". ReadFrom replaces the whole list rather
        /// than filling the existing one.
        /// </summary>
        public IList<CodeModel.LibraryElementReference> Variables = new List<CodeModel.LibraryElementReference>();

        /// <summary>
        /// Joins the references with no separator. A resolved reference contributes its escaped
        /// full name and an unresolved one its stored Name, so references to A and B give "AB", and
        /// an empty list gives an empty string.
        /// </summary>
        public string VariablesString
        {
            get
            {
                var result = "";

                foreach (var elementRef in this.Variables)
                    result += elementRef.Element != null ? elementRef.Element.FullNameIdentifier.OptEscapedValue : elementRef.Name;

                return result;
            }
        }

        public ExecutableImage.EventTaskTriggerCondition TriggerCondition
        {
            get
            {
                return m_TriggerCondition;
            }
            set
            {
                this.DoPropertyChange(ref m_TriggerCondition, nameof(TriggerCondition), value);
            }
        }

        public override object Clone()
        {
            return (TaskEventParameters) base.Clone();
        }

        protected override void WriteTo( Core.Persistence.Serialization.IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "triggerCondition", m_TriggerCondition);
            // The trigger condition is written as an attribute, and the variables as a list of
            // objects.
            writer.WriteListOfObjects("http://dev.jalmedor.eu/shark-ide-2", "variables", Variables);
        }

        protected override void ReadFrom( Core.Persistence.Serialization.IReader reader)
        {
            // Unlike the other parameter classes, a missing trigger condition resets to the enum
            // default instead of keeping the current value.
            TriggerCondition = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "triggerCondition", default(ExecutableImage.EventTaskTriggerCondition));
            Variables = reader.ReadListOfObjects<CodeModel.LibraryElementReference>("http://dev.jalmedor.eu/shark-ide-2", "variables");
        }

        private ExecutableImage.EventTaskTriggerCondition m_TriggerCondition;
    }

    /// <summary>
    /// One controller task: numeric id, category, name, priority, the programs it runs, and its
    /// category-specific parameters. All of these are written in the shared namespace.
    /// </summary>
    [Core.Persistence.Serialization.SerializationGuid("9C1E8534-513F-40e0-8241-C831E93B736C")]
    public class ControllerTaskDefinition : Parameters
    {
        /// <summary>
        /// Public fields rather than properties, so assigning them bypasses DoPropertyChange.
        /// </summary>
        public byte Id;
        public ExecutableImage.TaskCategory Category;
        public string Name;
        public IList<CodeModel.LibraryElementReference> ProgramsToRun = new List<CodeModel.LibraryElementReference>();
        public byte Priority;
        public TaskParameters Parameters;

        protected override void WriteTo( Core.Persistence.Serialization.IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "id", Id);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "category", Category);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "name", Name);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "priority", Priority);
            writer.WriteListOfObjects("http://dev.jalmedor.eu/shark-ide-2", "ptr", ProgramsToRun);
            // Parameters is written as a nested object under "taskParameters" and read back
            // through the TaskParameters base type, so any of the concrete subclasses can appear
            // there.
            PropertySerializer.WriteObject(writer, Parameters, "taskParameters");
        }

        protected override void ReadFrom( Core.Persistence.Serialization.IReader reader)
        {
            // Id and Priority are read as int with 0 as the default, then narrowed to byte by a
            // cast.
            Id = (byte)reader.ReadValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "id", (int) 0);
            Category = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "category", default(ExecutableImage.TaskCategory));
            Name = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "name", string.Empty);
            Priority = (byte)reader.ReadValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "priority", 0);
            // Both lists and the nested parameters are replaced with freshly read objects.
            ProgramsToRun = reader.ReadListOfObjects<CodeModel.LibraryElementReference>("http://dev.jalmedor.eu/shark-ide-2", "ptr");
            Parameters = PropertySerializer.ReadObject<TaskParameters>(reader, "taskParameters");
        }
    }

    public static partial class ControllerProperties
    {
        /// <summary>
        /// Project metadata strings. All default to null except the application version, which
        /// defaults to "1.0".
        /// </summary>
        [ItemDefinition]
        [Definition("controller")]
        public static readonly PropertyDefinitionBase<string> MetaProjectName
            = PropertyDefinitions.DefineAggregable<string>("Controller.metaProjectName", null);

        [ItemDefinition]
        [Definition("controller")]
        public static readonly PropertyDefinitionBase<string> MetaApplicationVersion
            = PropertyDefinitions.DefineAggregable<string>("Controller.metaApplicationVersion", "1.0");

        [ItemDefinition]
        [Definition("controller")]
        public static readonly PropertyDefinitionBase<string> MetaUserText1
            = PropertyDefinitions.DefineAggregable<string>("Controller.metaUserText1", null);

        [ItemDefinition]
        [Definition("controller")]
        public static readonly PropertyDefinitionBase<string> MetaUserText2
            = PropertyDefinitions.DefineAggregable<string>("Controller.metaUserText2", null);

        [ItemDefinition]
        [Definition("controller")]
        public static readonly PropertyDefinitionBase<string> MetaUserText3
            = PropertyDefinitions.DefineAggregable<string>("Controller.metaUserText3", null);

        [ItemDefinition]
        [Definition("controller")]
        public static readonly PropertyDefinitionBase<string> MetaUserText4
            = PropertyDefinitions.DefineAggregable<string>("Controller.metaUserText4", null);

        [ItemDefinition]
        [Definition("controller")]
        public static readonly PropertyDefinitionBase<string> MetaUserText5
            = PropertyDefinitions.DefineAggregable<string>("Controller.metaUserText5", null);

        /// <summary>
        /// Aggregable sequence of task definitions, null by default.
        /// </summary>
        [ItemDefinition]
        [Definition("controller")]
        public static readonly AggregablePropertyDefinition<IEnumerable<ControllerTaskDefinition>> TaskDefinition
            = PropertyDefinitions.DefineAggregableSeq<ControllerTaskDefinition>("Controller.TaskDefinition", null);

        /// <summary>
        /// The controller's byte order, little-endian unless set.
        /// </summary>
        [ItemDefinition]
        [Definition("controller")]
        public static readonly PropertyDefinitionBase<Endianness> ByteOrder
         = PropertyDefinitions.DefineAggregable<Endianness>("Controller.Configuration.byteOrder", Endianness.LittleEndian);

        /// <summary>
        /// The delegate ignores its argument and returns a new ConnectionParametersGroup on each
        /// call. The same pattern is used for the capabilities, resources, endpoints, backup and
        /// retain properties.
        /// </summary>
        [ItemDefinition]
        [Definition("controller")]
        public static readonly PropertyDefinitionBase<ConnectionParametersGroup> ConnectionParamsGroup
            = PropertyDefinitions.DefineSimple<ConnectionParametersGroup>("Controller.Connection", null, delegate(object x) { return new ConnectionParametersGroup(); });

        /// <summary>
        /// ControllerHwCapabilitiesComparer gives values of this type a case-insensitive,
        /// name-and-value equality.
        /// </summary>
        [ItemDefinition]
        [Definition("controller")]
        public static readonly PropertyDefinitionBase<ControllerHwCapabilities> HwCapabilities
            = PropertyDefinitions.DefineAggregable<ControllerHwCapabilities>("Controller.HwCapabilities", null, delegate(object x) { return new ControllerHwCapabilities(); });

        /// <summary>
        /// Resources and endpoints are flagged Transient, unlike every other property declared
        /// here.
        /// </summary>
        [ItemDefinition]
        [Definition("controller")]
        public static readonly PropertyDefinitionBase<ControllerHwResources> HwResources
            = PropertyDefinitions.DefineSimple<ControllerHwResources>("Controller.HwResources", null, delegate(object x) { return new ControllerHwResources(); }, PropertyFlags.Transient);

        [ItemDefinition]
        [Definition("controller")]
        public static readonly PropertyDefinitionBase<ControllerIpEndpoints> EndPoints
            = PropertyDefinitions.DefineSimple<ControllerIpEndpoints>("Controller.EndPoints", null, delegate(object x) { return new ControllerIpEndpoints(); }, PropertyFlags.Transient);

        /// <summary>
        /// Defaults to true, so a controller is enabled in debug unless this is cleared.
        /// </summary>
        [ItemDefinition]
        [Definition("controller")]
        public static readonly PropertyDefinitionBase<bool> EnabledInDebug
            = PropertyDefinitions.DefineAggregable<bool>("Controller.EnabledInDebug", true);

        [ItemDefinition]
        [Definition("controller")]
        public static readonly PropertyDefinitionBase<VariablesBackupParameters> VariablesBackup
            = PropertyDefinitions.DefineAggregable<VariablesBackupParameters>("Controller.VariableSaving", null, delegate(object x) { return new VariablesBackupParameters();});

        [ItemDefinition]
        [Definition("controller")]
        public static readonly PropertyDefinitionBase<RetainConfigurationParameters> RetainConfiguration
            = PropertyDefinitions.DefineSimple<RetainConfigurationParameters>("Controller.RetainConfiguration", null, delegate (object x) { return new RetainConfigurationParameters(); });

        /// <summary>
        /// The delegate ignores its argument and, each time it runs, returns the
        /// EnableExecExceptionsSettings value from SettingsService.Current.Settings, alongside the
        /// literal default false.
        /// </summary>
        [ItemDefinition]
        [Definition("controller")]
        public static readonly PropertyDefinitionBase<bool> EnableExecExceptions
            = PropertyDefinitions.DefineSimple<bool>("Controller.EnableExecExceptions", false,
                (_) => SolutionSettingsProperties.EnableExecExceptionsSettings.Get(SettingsService.Current.Settings));
    }
}
