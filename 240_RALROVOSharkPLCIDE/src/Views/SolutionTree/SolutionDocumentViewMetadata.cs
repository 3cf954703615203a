using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions;

namespace RALROVO.SharkPLC.IDE.Views.SolutionTree
{
    static class SolutionDocumentViewMetadata
    {
        /// <summary>
        /// Re-evaluation callbacks handed out by the dependency filter below; each stays here until
        /// the disposable returned for it is disposed.
        /// </summary>
        private static List<Action> m_RegisteredActions = new List<Action>();

        /// <summary>
        /// This event subscription is not meant to stay loaded in the final SW image, it is rather an
        /// optional feature for the IDE itself which may be kept or removed.
        /// If this feature is not required, just remove both UpdateFiltersOnModeChange and the ProjectReferencesViewWeight definition.
        /// </summary>
        [EventSubscription]
        public static readonly IDisposable UpdateFiltersOnModeChange = ApplicationEvents.EditingModeChangedEvent.Subscribe(change =>
        {
            // Every registered filter re-evaluates on any editing mode change, so the project
            // references view shows or hides without reopening the solution tree.
            foreach (Action action in m_RegisteredActions)
            {
                action();
            }
        });

        /// <summary>
        /// This definition is not meant to stay loaded in the final SW image, it is rather an
        /// optional feature for the IDE itself which may be kept or removed.
        /// If this definition is removed, the UpdateFiltersOnModeChange event must be removed too.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        static readonly MetadataDefinition ProjectReferencesViewWeight = MetadataDefinition.Create
            (typeof(SolutionDocumentView),
                MetadataProperties.Filter,
                new FilterBase[]
            {
                new DependencyFilter(action =>
                {
                    // Keep the callback so a mode change can trigger a re-filter; disposing the
                    // result removes it again, so released filters are not called later.
                    m_RegisteredActions.Add(action);
                    return new ActionOnDispose(() => { m_RegisteredActions.Remove(action); });
                }, new PredicateFilter(_ =>
                {
                    // Only result views are candidates; any other item falls through to false.
                    var resultTree = _ as ResultView;
                    if (resultTree != null)
                    {
                        // Matches when the result view's object type is ProjectReferencesView or
                        // one of its base types.
                        return resultTree.ObjectType.IsAssignableFrom(typeof(ProjectReferencesView));
                    }

                    return false;
                }))
            });
    }
}
