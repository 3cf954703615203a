/*
 * Defines string keys for the HMI editor's memory validation results and the contract for a
 * disposable validator. The validator keeps registered text menu entries, connections and gadget
 * display types in step with template memory. It publishes its results in a dictionary under those
 * keys and reports changes to subscribers through a callback.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Collections;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
    #region class ValidationResultKeysHmiEditor

    /// <summary>
    /// Keys of the memory validation results of the Hmi-Editor.
    /// </summary>
    public static class ValidationResultKeysHmiEditor
    {
        /// <summary>
        /// These key strings are the only link between a validator writing ValidationResults and a
        /// reader looking up a result, so both sides must use the same constant.
        /// </summary>
        public const string LevelsKey = "Some.Namespace.Levels";
        public const string RowCountKey = "Some.Namespace.RowCount";
        public const string ConnectionCountKey = "Some.Namespace.ConnectionCount";
        public const string AppHeapKey = "Some.Namespace.AppHeap";
        public const string OsHeapKey = "Some.Namespace.OsHeap";

    }

    #endregion

    /// <summary>
    /// Base type for validators ensuring consistency between requested gadget memory layout and actual
    /// hmitext template memory layout.
    /// </summary>
    public interface ITextTemplateMemoryValidator
        : IDisposable
    {
        //impl. detail :
        WeakReferenceKey<HmiTextMenuEntry> GetTargetForRegistration(EntryMemoryRegistrationBase registration);
        /// <summary>
        /// Maps each gadget definition to the helpers that watch its memory-relevant properties.
        /// </summary>
        Dictionary<IHmiTextGadgetDefinition, PropertyMemoryWatchRegistrationHelper[]> WatchedProperties { get; }
        void RegisterEntry(HmiTextMenuEntry entry);
        void UnregisterEntry(HmiTextMenuEntry entry);
        /// <summary>
        /// Connections are identified by Guid; RemoveConnection takes the same Guid that was added.
        /// </summary>
        void AddConnection(Guid connectionGuid);
        void RemoveConnection(Guid connectionGuid);
        /// <summary>
        /// Turns a gadget into the gadget definition under which it is tracked, as used by the add
        /// and remove display type calls.
        /// </summary>
        IHmiTextGadgetDefinition NormalizeDisplayType(IHmiTextGadget gadget);
        void RemoveDisplayTypeObject(IHmiTextGadgetDefinition displayType);
        void AddDisplayTypeObject(IHmiTextGadgetDefinition normalized);

        IDictionary<string, ValidationResult> ValidationResults { get; }
        /// <summary>
        /// The callback receives a result key and its ValidationResult; the returned IDisposable is
        /// the subscription's handle.
        /// </summary>
        IDisposable CreateResultsSubscription(Action<string, ValidationResult> callback);
    }
}
