/*
 * Ties the menus and the main window to application state. On each menu update, a handler flags
 * the menu parts whose command matches an active root command found in the global lookup. A lookup
 * action on the same key refreshes the context, main and ribbon menus and makes WPF re-query
 * command states. Task bundle exceptions other than cancellations are traced. The window title
 * shows the version, plus the path of the current solution document when there is one. It is set
 * at initialization and rewritten when the document lookup changes, with m_lastDocument stopping
 * repeat updates. Settings loading is also started at initialization.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.SettingsModel;
using RALROVO.Core.Collections;
using RALROVO.Core.Logging;
using RALROVO.SharkPLC.IDE.Definitions.Versioning;
using Microsoft.Practices.Composite.Presentation.Events;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    internal static partial class BaseEventHandlers
    {
        /// <summary>
        /// Holds the solution document for which the title was last written, or null if that write
        /// had no document. It is compared on each document lookup change so that an unchanged
        /// document leaves the title alone.
        /// </summary>
        private static WeakReferenceKey<SolutionDocument> m_lastDocument;

        /// <summary>
        /// Runs on every menu update. The event payload's Item2 is the sequence of menu parts, and
        /// each part's "activity" and "activityroot" metadata is recomputed against the current
        /// active root commands.
        /// </summary>
        [EventSubscription]
        public static readonly IDisposable IdeRestoreStateAfterSolutionLoaded =
            ApplicationEvents.MenuUpdatedEvent.Subscribe(x =>
                                                         {
                                                             // Takes a snapshot of the CommandContext entries
                                                             // under the "ActiveRootCommand" lookup key, ignoring
                                                             // entries of any other type.
                                                             var mappings = GlobalContext.LookupManager.GlobalLookup["ActiveRootCommand"]
                                                                                         .OfType<CommandContext>()
                                                                                         .ToArray();
                                                             // This is an inner join on Command. A menu part
                                                             // appears once for each active root with the same
                                                             // command, and parts with no matching root do not
                                                             // appear. If two roots share a command, the part is
                                                             // paired twice, and the later root in the mappings
                                                             // order wins at the assignment below.
                                                             var actualMappings =
                                                                 x.Item2.Join(mappings, mp => mp.Command, root => root.Command, (mp, root) => new { mp, root });
                                                             // Every part is reset before the matches are
                                                             // applied, so a part whose command is no longer
                                                             // active loses its flag. Running this loop after the
                                                             // one below would erase the new flags. The explicit
                                                             // MenuPart loop variable casts each element of
                                                             // Item2.
                                                             foreach (MenuPart mp in x.Item2) // clear old
                                                             {
                                                                 mp.Metadata["activity"] = false;
                                                                 mp.Metadata["activityroot"] = null;
                                                             }

                                                             // The join is evaluated lazily here, after the
                                                             // reset, so it uses the mappings snapshot taken
                                                             // above.
                                                             foreach (var o in actualMappings) { o.mp.Metadata["activity"] = true; o.mp.Metadata["activityroot"] = o.root; }
                                                         });

        /// <summary>
        /// Registered under the same "ActiveRootCommand" key that the menu handler reads. It
        /// ignores its arguments and simply refreshes every menu surface.
        /// </summary>
        [LookupAction("ActiveRootCommand", "")]
        private static LookupAction<CommandContext> action42 = (x, args) =>
                                                               {
                                                                   GlobalContext.ContextMenu.UpdateAppearance();
                                                                   GlobalContext.MainMenu.UpdateAppearance();
                                                                   GlobalContext.RibbonMenu.UpdateAppearance();
                                                                   // CommandManager.InvalidateRequerySuggested raises
                                                                   // WPF's RequerySuggested, so bound commands
                                                                   // re-evaluate CanExecute after the menus are
                                                                   // updated.
                                                                   System.Windows.Input.CommandManager.InvalidateRequerySuggested();
                                                               };

        /// <summary>
        /// The payload is a collection of exceptions gathered from a task bundle. Each one is
        /// handled on its own, so a single bad entry does not hide the others.
        /// </summary>
        [EventSubscription]
        public static readonly IDisposable ReportTaskExceptions = ApplicationEvents.TaskBundleExceptionEvent.Subscribe(exceptions =>
                                                                                                                           {
                                                                                                                               foreach (Exception exception in
                                                                                                                               exceptions)
                                                                                                                               {
                                                                                                                                   // Cancellations are skipped. Every other exception
                                                                                                                                   // is traced under the RuntimeEngine tag with a
                                                                                                                                   // message passed through GT._, and
                                                                                                                                   // exception.ToString() includes the type, message
                                                                                                                                   // and stack trace.
                                                                                                                                   if (exception is not OperationCanceledException)
                                                                                                                                       CommonTaskHelpers
                                                                                                                                          .EmitTrace(
                                                                                                                                                      SharkIdeInfTraceTags.RuntimeEngine,
                                                                                                                                                      GT._("Task non-fatal exception"),
                                                                                                                                                      exception.ToString());
                                                                                                                               }
                                                                                                                           });

        /// <summary>
        /// Fires for the "IDocument" lookup key. The window title is rewritten only when the first
        /// SolutionDocument in the lookup differs from the one recorded last time.
        /// </summary>
        [LookupAction("IDocument", "")]
        private static LookupAction<SolutionDocument> TitleSetupDocumentChanged = (x, args) =>
                                                                                  {
                                                                                      // With no application or main window there is
                                                                                      // nothing to title. m_lastDocument is also left
                                                                                      // untouched here, so the next call still compares
                                                                                      // against the old value.
                                                                                      if (Application.Current == null || Application.Current.MainWindow == null)
                                                                                      {
                                                                                          return;
                                                                                      }

                                                                                      var window = Application.Current.MainWindow;
                                                                                      // Other document types in the lookup are ignored. If
                                                                                      // there is no SolutionDocument, the result is null
                                                                                      // and the title falls back to its version-only form.
                                                                                      var document = x.OfType<SolutionDocument>().FirstOrDefault();
                                                                                      // Returns early when the document is the same one as
                                                                                      // last time, so repeated lookup notifications for
                                                                                      // one solution do not rewrite the title.
                                                                                      if (m_lastDocument.Equals(document))
                                                                                      {
                                                                                          return;
                                                                                      }

                                                                                      // The new value is recorded before the title is
                                                                                      // written, and a null document is recorded too. A
                                                                                      // later switch from null to a document therefore
                                                                                      // counts as a change.
                                                                                      m_lastDocument = DefferedExtensions.AsWeakKey(document);
                                                                                      if (document != null)
                                                                                      {
                                                                                          // The document's definition stream path fills the
                                                                                          // {1} slot. For version V and path P, the title
                                                                                          // reads the product name, then "V | P".
                                                                                          var path = ItemProperties.DefinitionStreamPathProperty.Get(document);
                                                                                          window.Title = SH.Format(GT._("Caldelio Integrated Development Environment {0} | {1}"),
                                                                                                                   VersionInformationImports
                                                                                                                      .VersionFromReleaseNotesShort,
                                                                                                                   path);
                                                                                      }
                                                                                      else
                                                                                      {
                                                                                          // This uses the same format as the one set at
                                                                                          // initialization, so closing the solution returns
                                                                                          // the title to its startup text.
                                                                                          window.Title = SH.Format(GT._("Caldelio Integrated Development Environment {0}"),
                                                                                                                   VersionInformationImports
                                                                                                                      .VersionFromReleaseNotesShort);
                                                                                      }
                                                                                  };

        /// <summary>
        /// Sets the version-only title once at startup, before any solution document has been seen.
        /// It runs on the UI thread because it writes a window property.
        /// </summary>
        [EventSubscription]
        public static readonly IDisposable TitleSetupAfterApplicationInitialized = ApplicationEvents.ApplicationInitializedEvent.Subscribe(val =>
                                                                                                                                           {
                                                                                                                                               // This is the same guard as the document handler:
                                                                                                                                               // without an application or main window, no title is
                                                                                                                                               // written.
                                                                                                                                               if (
                                                                                                                                                   Application
                                                                                                                                                      .Current ==
                                                                                                                                                   null ||
                                                                                                                                                   Application
                                                                                                                                                      .Current
                                                                                                                                                      .MainWindow ==
                                                                                                                                                   null)
                                                                                                                                               {
                                                                                                                                                   return;
                                                                                                                                               }

                                                                                                                                               Application
                                                                                                                                                  .Current
                                                                                                                                                  .MainWindow.Title =
                                                                                                                                                   SH.Format(GT._("Caldelio Integrated Development Environment {0}"),
                                                                                                                                                             VersionInformationImports
                                                                                                                                                                .VersionFromReleaseNotesShort);
                                                                                                                                           }, ThreadOption.UIThread);

        /// <summary>
        /// The remaining settings are loaded on the UI thread only after initialization has been
        /// published. Other initialization handlers may run before or after this one, since no
        /// order among them is shown.
        /// </summary>
        [EventSubscription]
        public static readonly IDisposable SettingsLoadAfterApplicationInitialized = ApplicationEvents
                                                                                    .ApplicationInitializedEvent.Subscribe(val =>
                                                                                                                           {
                                                                                                                               SettingsService.Current
                                                                                                                                              .LoadSettingsRest();
                                                                                                                           }, ThreadOption.UIThread);
    }
}
