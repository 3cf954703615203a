using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.ExecutableImage.History;

namespace RALROVO.SharkPLC.IDE.Definitions.HistoryModel
{
    /// <summary>
    /// The properties of a history log item ("historylog") and the history id of a controller
    /// (never came; written from their callers in 330, 156 and the API 266). The log's
    /// document is a <see cref="HistoryLogDocument"/>, made on demand.
    /// </summary>
    public static class HistoryLogProperties
    {
        /// <summary>The variables the log records, each on its controller.</summary>
        [ItemDefinition, Definition(HistoryItemKeys.HistoryLog)]
        public static readonly SimplePropertyDefinition<IEnumerable<VariableProbe>> Probes = PropertyDefinitions.DefineSimple<IEnumerable<VariableProbe>>(
            "HistoryLog.Probes", null, x => new VariableProbe[0], PropertyFlags.Normal);

        /// <summary>The log the chart tools add their variables to; emptied when the solution loads.</summary>
        [ItemDefinition, Definition(HistoryItemKeys.HistoryLog)]
        public static readonly SimplePropertyDefinition<bool> IsDefaultChartLog = PropertyDefinitions.DefineSimple<bool>(
            "HistoryLog.IsDefaultChartLog", false, null, PropertyFlags.Normal);

        /// <summary>Whether the controller itself keeps the history (built into its image).</summary>
        [ItemDefinition, Definition(HistoryItemKeys.HistoryLog)]
        public static readonly SimplePropertyDefinition<bool> PlcHistoryProperty = PropertyDefinitions.DefineSimple<bool>(
            "HistoryLog.PlcHistory", false, null, PropertyFlags.Normal);

        [ItemDefinition, Definition(HistoryItemKeys.HistoryLog)]
        public static readonly SimplePropertyDefinition<HistoryType> HistoryTypeProperty = PropertyDefinitions.DefineSimple<HistoryType>(
            "HistoryLog.HistoryType", HistoryType.Synchronous, null, PropertyFlags.Normal);

        /// <summary>Bytes of controller memory for the log (the property grid accepts 1 kB to 128 kB).</summary>
        [ItemDefinition, Definition(HistoryItemKeys.HistoryLog)]
        public static readonly SimplePropertyDefinition<uint> MemoryBufferSizeProperty = PropertyDefinitions.DefineSimple<uint>(
            "HistoryLog.MemoryBufferSize", 1024, null, PropertyFlags.Normal);

        [ItemDefinition, Definition(HistoryItemKeys.HistoryLog)]
        public static readonly SimplePropertyDefinition<TimeSpan> SavePeriodProperty = PropertyDefinitions.DefineSimple<TimeSpan>(
            "HistoryLog.SavePeriod", TimeSpan.FromSeconds(1), null, PropertyFlags.Normal);

        /// <summary>The variable enabling the log (a reference by its full name).</summary>
        [ItemDefinition, Definition(HistoryItemKeys.HistoryLog)]
        public static readonly SimplePropertyDefinition<LibraryElementReference> EnableVariableFqNameProperty = PropertyDefinitions.DefineSimple<LibraryElementReference>(
            "HistoryLog.EnableVariableFqName", null, null, PropertyFlags.Normal);

        /// <summary>The variable triggering a record.</summary>
        [ItemDefinition, Definition(HistoryItemKeys.HistoryLog)]
        public static readonly SimplePropertyDefinition<LibraryElementReference> TriggerVariableFqNameProperty = PropertyDefinitions.DefineSimple<LibraryElementReference>(
            "HistoryLog.TriggerVariableFqName", null, null, PropertyFlags.Normal);

        /// <summary>The variable giving a record's time.</summary>
        [ItemDefinition, Definition(HistoryItemKeys.HistoryLog)]
        public static readonly SimplePropertyDefinition<LibraryElementReference> TimestampVariableFqNameProperty = PropertyDefinitions.DefineSimple<LibraryElementReference>(
            "HistoryLog.TimestampVariableFqName", null, null, PropertyFlags.Normal);

        /// <summary>Whether the deploy gives probes without key metadata a default key.</summary>
        [ItemDefinition, Definition(HistoryItemKeys.HistoryLog)]
        public static readonly SimplePropertyDefinition<bool> GenerateDefaultKeysProperty = PropertyDefinitions.DefineSimple<bool>(
            "HistoryLog.GenerateDefaultKeys", false, null, PropertyFlags.Normal);

        /// <summary>Whether the deploy gives an enumerated probe without state map its enumeration's values.</summary>
        [ItemDefinition, Definition(HistoryItemKeys.HistoryLog)]
        public static readonly SimplePropertyDefinition<bool> GenerateDefaultEnumStatemapProperty = PropertyDefinitions.DefineSimple<bool>(
            "HistoryLog.GenerateDefaultEnumStatemap", false, null, PropertyFlags.Normal);

        /// <summary>The id a controller's history is known by (column names of a download, the API).</summary>
        [ItemDefinition, Definition("controller")]
        public static readonly SimplePropertyDefinition<string> RuntimeId = PropertyDefinitions.DefineSimple<string>(
            "Controller.HistoryRuntimeId", null, null, PropertyFlags.Normal);

        /// <summary>A history log's document: the values recorded while debugging.</summary>
        [ItemDefinition, Definition(HistoryItemKeys.HistoryLog)]
        public static readonly PropertyDefinitionBase<IDocument> DocumentProperty =
            PropertyDefinitions.OverrideSimple<IDocument>(ItemProperties.DocumentProperty, null,
                x => new HistoryLogDocument((Item)x));
    }
}
