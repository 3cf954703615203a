using System;
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using Microsoft.Practices.Composite.Presentation.Events;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// Keeps the type, variable, library and reference models in step with build and solution
    /// events. Finishing a compilation, finishing a deploy, closing a solution and loading a
    /// solution each invalidate the current TypeManager. When the type manager reports that it has
    /// been invalidated, variables are updated and libraries invalidated under one lock, and then
    /// references are refreshed. Loading a project, or changing a project's module references
    /// property, refreshes the references directly. All handlers run on a background thread except
    /// the property change handler, which runs on the UI thread.
    /// </summary>
    internal static class CodeModelEventHandlers
    {
        /// <summary>
        /// Runs on a background thread, so two invalidation events can be handled at the same time.
        /// The lock keeps those runs from overlapping in the update section.
        /// </summary>
        [EventSubscription]
        private static readonly IDisposable UpdateTypeManagerUpdated = RALROVO.SharkPLC.IDE.Definitions.Events.CodeModelEvents.TypeManagerInvalidatedEvent.Subscribe(x =>
                                                                                                                                                                    {
                                                                                                                                                                        // Locking on the VariableManager.Current instance
                                                                                                                                                                        // serializes this block with any other code that
                                                                                                                                                                        // locks the same object. The variable update and the
                                                                                                                                                                        // library invalidation then happen together,
                                                                                                                                                                        // relative to that code.
                                                                                                                                                                        lock (VariableManager.Current)
                                                                                                                                                                        {
                                                                                                                                                                            VariableManager.Current.Update();
                                                                                                                                                                            // The libraries are invalidated after the variables
                                                                                                                                                                            // are updated and while the lock is still held.
                                                                                                                                                                            LibraryManager.Current.Invalidate();
                                                                                                                                                                        }

                                                                                                                                                                        // Called after the lock is released, so the
                                                                                                                                                                        // reference refresh never runs while holding the
                                                                                                                                                                        // VariableManager lock.
                                                                                                                                                                        ReferencesManager.UpdateAsync();
                                                                                                                                                                    }, ThreadOption.BackgroundThread);

        /// <summary>
        /// A finished compilation invalidates the types, so the type model is rebuilt from the new
        /// build output.
        /// </summary>
        [EventSubscription]
        private static readonly IDisposable UpdateAfterCompile = RALROVO.SharkPLC.IDE.Definitions.Events.BuildEvents.CompilationFinishedEvent.Subscribe(x =>
                                                                                                                                                    {
                                                                                                                                                        TypeManager.Current.Invalidate();
                                                                                                                                                    }, ThreadOption.BackgroundThread);

        /// <summary>
        /// This has the same effect after a deploy: the only action is invalidating the current
        /// TypeManager.
        /// </summary>
        [EventSubscription]
        private static readonly IDisposable UpdateAfterDeploy = RALROVO.SharkPLC.IDE.Definitions.Events.BuildEvents.DeployFinishedEvent.Subscribe(x =>
                                                                                                                                              {
                                                                                                                                                  TypeManager
                                                                                                                                                     .Current
                                                                                                                                                     .Invalidate();
                                                                                                                                              }, ThreadOption.BackgroundThread);

        /// <summary>
        /// Closing a solution invalidates the types, so the type model drops what came from the
        /// closed solution.
        /// </summary>
        [EventSubscription]
        private static readonly IDisposable VariableModelUpdateAfterSolutionClosed = SolutionEvents
                                                                                    .SolutionClosedEvent.Subscribe(item =>
                                                                                                                   {
                                                                                                                       TypeManager.Current.Invalidate();
                                                                                                                   }, ThreadOption.BackgroundThread);

        /// <summary>
        /// Loading a solution also invalidates the types. Loading and closing are handled the same
        /// way.
        /// </summary>
        [EventSubscription]
        private static readonly IDisposable m_UpdateAfterSolutionLoaded = SolutionEvents
                                                                         .SolutionLoadedEvent.Subscribe(item =>
                                                                                                        {
                                                                                                            TypeManager.Current.Invalidate();
                                                                                                        }, ThreadOption.BackgroundThread);

        /// <summary>
        /// Loading a project refreshes its references straight away and does not invalidate the
        /// types.
        /// </summary>
        [EventSubscription]
        private static readonly IDisposable m_UpdateAfterProjectLoaded = SolutionEvents
                                                                        .ProjectLoadedEvent.Subscribe(item =>
                                                                                                      {
                                                                                                          ReferencesManager.UpdateAsync();
                                                                                                      }, ThreadOption.BackgroundThread);

        /// <summary>
        /// The third argument is a filter that Prism evaluates before calling the handler. Only a
        /// change to ModuleReferencesProperty on an item that IsItem reports as a "project" passes.
        /// For example, a change to another property on a project, or to ModuleReferencesProperty
        /// on a non-project item, is skipped. Unlike the other handlers here, this one runs on the
        /// UI thread.
        /// </summary>
        [EventSubscription]
        private static readonly IDisposable
            m_UpdateOnProjectReferencesChange = RALROVO.ApplicationModel.Definitions.Events.ApplicationEvents.PropertyChangedEvent.Subscribe(x =>
                                                                                                                                               {
                                                                                                                                                   ReferencesManager
                                                                                                                                                      .UpdateAsync();
                                                                                                                                               },
                                                                                                                                           ThreadOption.UIThread,
                                                                                                                                           x =>
                                                                                                                                               x.Item2 ==
                                                                                                                                               CompilationProperties
                                                                                                                                                  .ModuleReferencesProperty &&
                                                                                                                                               x.Item1
                                                                                                                                                .IsItem("project"));
    }
}
