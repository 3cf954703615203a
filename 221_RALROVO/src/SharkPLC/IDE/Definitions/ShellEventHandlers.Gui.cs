/*
 * Keeps running root commands and open dialogs in one shared list, fed by two lookup actions that
 * react to collection change notifications. After each change, the newest entry picks the mouse
 * cursor: a command shows the wait cursor, while a dialog or an empty list restores the default.
 * Cursor changes are posted to the UI context.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Lookup;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    internal static class ShellEventHandlers
    {
        #region Shell

        /// <summary>
        /// Shared by both actions, so its order interleaves commands and dialogs and the last
        /// element counts as topmost.
        /// </summary>
        private static readonly List<object> m_CommandsAndDialogs = new List<object>();

        [LookupAction("ActiveRootCommand")]
        private static LookupAction<CommandContext> m_ActiveRootCommandAction = new LookupAction<CommandContext>((IEnumerable<CommandContext> x, NotifyCollectionChangedEventArgs args) =>
        {
            if (args.NewItems != null)
            {
                m_CommandsAndDialogs.AddRange(args.NewItems);
            }
            if (args.OldItems != null)
            {
                m_CommandsAndDialogs.RemoveRange(args.OldItems);
            }

            // Example: a command then a dialog are added, so the dialog is last and the cursor
            // resets; once the dialog is removed, the command is last and the wait cursor returns.
            if (m_CommandsAndDialogs.LastOrDefault() is CommandContext) { GlobalContext.UIContext.Post((d) => { Mouse.OverrideCursor = Cursors.Wait; }, null); }
            else if (m_CommandsAndDialogs.Count == 0 || m_CommandsAndDialogs.LastOrDefault() is IDialogLogic) { GlobalContext.UIContext.Post((d) => { Mouse.OverrideCursor = null; }, null); }
        });

        [LookupAction("IDialog")]
        private static LookupAction<IDialogLogic> m_DialogAction = new LookupAction<IDialogLogic>((IEnumerable<IDialogLogic> x, NotifyCollectionChangedEventArgs args) =>
        {
            if (args.NewItems != null)
            {
                m_CommandsAndDialogs.AddRange(args.NewItems);
            }
            if (args.OldItems != null)
            {
                m_CommandsAndDialogs.RemoveRange(args.OldItems);
            }

            // Same rule as the command action, so the cursor matches whichever collection changed.
            if (m_CommandsAndDialogs.LastOrDefault() is CommandContext) { GlobalContext.UIContext.Post((d) => { Mouse.OverrideCursor = Cursors.Wait; }, null); }
            else if (m_CommandsAndDialogs.Count == 0 || m_CommandsAndDialogs.LastOrDefault() is IDialogLogic) { GlobalContext.UIContext.Post((d) => { Mouse.OverrideCursor = null; }, null); }
        });
        #endregion //Shell
    }
}
