/*
 * Adds two per-runtime-info properties that are never saved, each built by its factory when first
 * needed.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

using System;
using System.Collections.Concurrent;

namespace RALROVO.SharkPLC.IDE.Definitions.CodeModel {

    public static class VariableRuntimeInfoPropertiesDebug {
        /// <summary>
        /// One concurrent dictionary per runtime info, mapping integer keys to value models, so it
        /// can be filled from several threads.
        /// </summary>
        [ItemDefinition, Definition(typeof(VariableRuntimeInfo))]
        public readonly static PropertyDefinitionBase<ConcurrentDictionary<Int32, ValueModel>> StackValues = PropertyDefinitions.DefineSimple<ConcurrentDictionary<Int32, ValueModel>>(@"VariableRuntimeInfo.StackValues", null, x => new ConcurrentDictionary<Int32, ValueModel>(), PropertyFlags.DoNotSave);

        /// <summary>
        /// This factory is the only place the internal StampModel constructor is called.
        /// </summary>
        [ItemDefinition, Definition(typeof(VariableRuntimeInfo))]
        public readonly static PropertyDefinitionBase<StampModel> StampModel = PropertyDefinitions.DefineSimple<StampModel>(@"VariableRuntimeInfo.StampModel", null, x => new StampModel(), PropertyFlags.DoNotSave);
    }
}
