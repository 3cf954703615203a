/*
 * Declares SCADA export/import metadata properties as static definitions that are built once, when
 * the class is first initialized. Each definition is created through
 * PropertyDefinitions.DefineSimple from a dotted key, a default value, a second argument left at
 * its default, and one shared flag set. The two Definition attributes attach every property to
 * both the "library.metadata.vmodel" and the "library.metadata.parameter" categories. The
 * ItemDefinition attribute marks each field for the composition layer to pick up.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using System;
using System.Windows;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public static class ScadaMetadataProperties
    {
        /// <summary>
        /// This one flag value is passed to every definition below, so changing it changes all of
        /// them together.
        /// </summary>
        private const PropertyFlags MetadataPropertyFlags = (PropertyFlags)321;

        /// <summary>
        /// The value type is the nullable bool?, so its default is null. That gives three states:
        /// null, true and false.
        /// </summary>
        [ItemDefinition]
        [Definition("library.metadata.vmodel")]
        [Definition("library.metadata.parameter")]
        public static readonly PropertyDefinitionBase<bool?> SCADAImport = PropertyDefinitions.DefineSimple<bool?>("Library.Metadata.ExportImportScada_SCADAImport", default, default, MetadataPropertyFlags);

        /// <summary>
        /// A string whose default is null until it is set.
        /// </summary>
        [ItemDefinition]
        [Definition("library.metadata.vmodel")]
        [Definition("library.metadata.parameter")]
        public static readonly PropertyDefinitionBase<string> DataPointType = PropertyDefinitions.DefineSimple<string>("Library.Metadata.ExportImportScada_DataPointType", default, default, MetadataPropertyFlags);

        /// <summary>
        /// Both state-mapping properties start at the default value of their StateMappings type.
        /// </summary>
        [ItemDefinition]
        [Definition("library.metadata.vmodel")]
        [Definition("library.metadata.parameter")]
        public static readonly PropertyDefinitionBase<StateMappings<ScadaStateMapping>> StateMappings = PropertyDefinitions.DefineSimple<StateMappings<ScadaStateMapping>>("Library.Metadata.ExportImportScada_StateMappings", default, default, MetadataPropertyFlags);

        [ItemDefinition]
        [Definition("library.metadata.vmodel")]
        [Definition("library.metadata.parameter")]
        public static readonly PropertyDefinitionBase<StateMappings<ScadaTpgStateMapping>> TpgStateMappings = PropertyDefinitions.DefineSimple<StateMappings<ScadaTpgStateMapping>>("Library.Metadata.ExportImportScada_TpgStateMappings", default, default, MetadataPropertyFlags);

        /// <summary>
        /// The two alarm checks default to false, while AlarmMemoryEnabled below defaults to true.
        /// </summary>
        [ItemDefinition]
        [Definition("library.metadata.vmodel")]
        [Definition("library.metadata.parameter")]
        public static readonly PropertyDefinitionBase<bool> CheckAlarmMin = PropertyDefinitions.DefineSimple<bool>("Library.Metadata.ExportImportScada_CheckAlarmMin", false, default, MetadataPropertyFlags);

        [ItemDefinition]
        [Definition("library.metadata.vmodel")]
        [Definition("library.metadata.parameter")]
        public static readonly PropertyDefinitionBase<bool> CheckAlarmMax = PropertyDefinitions.DefineSimple<bool>("Library.Metadata.ExportImportScada_CheckAlarmMax", false, default, MetadataPropertyFlags);

        [ItemDefinition]
        [Definition("library.metadata.vmodel")]
        [Definition("library.metadata.parameter")]
        public static readonly PropertyDefinitionBase<bool> AlarmMemoryEnabled = PropertyDefinitions.DefineSimple<bool>("Library.Metadata.ExportImportScada_AlarmMemoryEnabled", true, default, MetadataPropertyFlags);

        /// <summary>
        /// The delay defaults to TimeSpan.Zero, which means no delay until one is set.
        /// </summary>
        [ItemDefinition]
        [Definition("library.metadata.vmodel")]
        [Definition("library.metadata.parameter")]
        public static readonly PropertyDefinitionBase<TimeSpan> AlarmDelay = PropertyDefinitions.DefineSimple<TimeSpan>("Library.Metadata.ExportImportScada_AlarmDelay", TimeSpan.Zero, default, MetadataPropertyFlags);

        /// <summary>
        /// The default is written with its fully qualified name because, inside this class, the
        /// simple name AnalogOutputType refers to this field. Written as
        /// AnalogOutputType.PlusMinusInit, it would look for a member of the field and fail to
        /// compile.
        /// </summary>
        [ItemDefinition]
        [Definition("library.metadata.vmodel")]
        [Definition("library.metadata.parameter")]
        public static readonly PropertyDefinitionBase<AnalogOutputType> AnalogOutputType = PropertyDefinitions.DefineSimple<AnalogOutputType>("Library.Metadata.ExportImportScada_AnalogOutputType", RALROVO.SharkPLC.IDE.Definitions.AnalogOutputType.PlusMinusInit, default, MetadataPropertyFlags);

        /// <summary>
        /// Both limit checks default to true, unlike the alarm checks, which default to false.
        /// </summary>
        [ItemDefinition]
        [Definition("library.metadata.vmodel")]
        [Definition("library.metadata.parameter")]
        public static readonly PropertyDefinitionBase<bool> CheckLowLimit = PropertyDefinitions.DefineSimple<bool>("Library.Metadata.ExportImportScada_CheckLowLimit", true, default, MetadataPropertyFlags);

        /// <summary>
        /// The key ends in "CheckHiLimit" rather than matching the field name, so any search for
        /// this property must use that key text.
        /// </summary>
        [ItemDefinition]
        [Definition("library.metadata.vmodel")]
        [Definition("library.metadata.parameter")]
        public static readonly PropertyDefinitionBase<bool> CheckHighLimit = PropertyDefinitions.DefineSimple<bool>("Library.Metadata.ExportImportScada_CheckHiLimit", true, default, MetadataPropertyFlags);

        /// <summary>
        /// No type argument is given, so the type comes from the 0.0 literal and is double. Writing
        /// 0 instead would make it int, which does not match PropertyDefinitionBase&lt;double&gt;.
        /// </summary>
        [ItemDefinition]
        [Definition("library.metadata.vmodel")]
        [Definition("library.metadata.parameter")]
        public static readonly PropertyDefinitionBase<double> Decrement = PropertyDefinitions.DefineSimple("Library.Metadata.ExportImportScada_Decrement", 0.0, default, MetadataPropertyFlags);

        [ItemDefinition]
        [Definition("library.metadata.vmodel")]
        [Definition("library.metadata.parameter")]
        public static readonly PropertyDefinitionBase<double> Increment = PropertyDefinitions.DefineSimple("Library.Metadata.ExportImportScada_Increment", 0.0, default, MetadataPropertyFlags);

        /// <summary>
        /// Starts at the default value of the AnalogButtons type.
        /// </summary>
        [ItemDefinition]
        [Definition("library.metadata.vmodel")]
        [Definition("library.metadata.parameter")]
        public static readonly PropertyDefinitionBase<AnalogButtons> AnalogButtons = PropertyDefinitions.DefineSimple<AnalogButtons>("Library.Metadata.ExportImportScada_AnalogButtons", default, default, MetadataPropertyFlags);

        /// <summary>
        /// A string whose default is null, like DataPointType.
        /// </summary>
        [ItemDefinition]
        [Definition("library.metadata.vmodel")]
        [Definition("library.metadata.parameter")]
        public static readonly PropertyDefinitionBase<string> UserFriendlyName = PropertyDefinitions.DefineSimple<string>("Library.Metadata.ExportImportScada_UserFriendlyName", default, default, MetadataPropertyFlags);
    }
}
