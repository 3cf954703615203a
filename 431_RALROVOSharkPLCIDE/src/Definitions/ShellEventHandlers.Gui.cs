/*
 * Tracks the order in which command contexts and dialogs become active and sets the mouse cursor
 * from the newest one. Both lookup actions add new items to, and remove old items from, one shared
 * list. They then show the wait cursor when the last entry is a CommandContext, and clear the
 * override when the list is empty or the last entry is a dialog.
 */
namespace RALROVO.SharkPLC.IDE.Definitions {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.Core.Extensions;
    using RALROVO.ApplicationModel.Lookup;


    static class ShellEventHandlers {
        /// <summary>
        /// Shared by both handlers, with the newest entry at the end. For example, a command starts
        /// ([cmd]) and the cursor is wait; it opens a dialog ([cmd, dlg]) and the cursor is normal;
        /// the dialog closes ([cmd]) and the cursor is wait again.
        /// </summary>
        private static readonly List<Object> m_CommandsAndDialogs = new List<Object>();

        [LookupAction("ActiveRootCommand")]
        private static LookupAction<CommandContext> action42 = ( x, args ) => {
            if (args.NewItems != null) {
                m_CommandsAndDialogs.AddRange(args.NewItems);
            }
            if (args.OldItems != null) {
                m_CommandsAndDialogs.RemoveRange(args.OldItems);
            }
            if (m_CommandsAndDialogs.LastOrDefault() is CommandContext) {
                Mouse.OverrideCursor = Cursors.Wait;
            } else if (m_CommandsAndDialogs.Count == 0 || m_CommandsAndDialogs.LastOrDefault() is IDialogLogic) {
                Mouse.OverrideCursor = null;
            }
        };
        [LookupAction("IDialog")]
        private static LookupAction<IDialogLogic> action43 = ( x, args ) => {
            if (args.NewItems != null) {
                m_CommandsAndDialogs.AddRange(args.NewItems);
            }
            if (args.OldItems != null) {
                m_CommandsAndDialogs.RemoveRange(args.OldItems);
            }
            if (m_CommandsAndDialogs.LastOrDefault() is CommandContext) {
                Mouse.OverrideCursor = Cursors.Wait;
            } else if (m_CommandsAndDialogs.Count == 0 || m_CommandsAndDialogs.LastOrDefault() is IDialogLogic) {
                Mouse.OverrideCursor = null;
            }
        };

    }

}
