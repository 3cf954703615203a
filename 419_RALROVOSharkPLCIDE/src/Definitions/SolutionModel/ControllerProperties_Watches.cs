/*
 * Registers on controller items one internal, shared property holding a persistable list of
 * watched variable references, with a null default.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Persistence.SerializationHelpers;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public static class ControllerProperties_Watches
    {
        [ItemDefinition, Definition("controller")]
        public static readonly SimplePropertyDefinition<PersistentList<VariableModelReference>> PersistentWatchesProperty =
            new SimplePropertyDefinition<PersistentList<VariableModelReference>>("Controller.PersistentWatches", null, null, false, false,
                PropertyFlags.IsInternal | PropertyFlags.Shared);
    }
}
