/*
 * Defines two properties attached to controller items: a persisted map from names to history ids
 * and a volatile IdFixture slot.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;

namespace RALROVO.SharkPLC.IDE.Definitions.CompilationModel
{
    public static class HistoryCompilationProperties
    {
        /// <summary>
        /// Each item starts with an empty HistoryIdMap from the default factory;
        /// HistoryItemMetadata ties this property to the histidmap standalone part.
        /// </summary>
        [ItemDefinition, Definition("controller")]
        public static readonly PropertyDefinitionBase<HistoryIdMap> PersistentHistoryIdMapProperty =
            new SimplePropertyDefinition<HistoryIdMap>("CompilationProperties.PersistentHistoryIdMap",
                                                        null, x => new HistoryIdMap(), false, false,
                                                        PropertyFlags.EteLink | PropertyFlags.NotUndoable);

        /// <summary>
        /// Defaults to null rather than a new instance, so readers must handle an absent fixture.
        /// </summary>
        [ItemDefinition, Definition("controller")]
        public static readonly PropertyDefinitionBase<IdFixture> VolatileHistoryIdFixtureProperty =
                    new SimplePropertyDefinition<IdFixture>("CompilationProperties.VolatileHistoryIdFixture",
                                                                null, x => null as IdFixture,
                                                                false, false,
                                                                PropertyFlags.Volatile);
    }
}
