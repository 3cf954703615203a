/*
 * Tracks running commands and open dialogs in one shared list, in order of arrival, and sets the
 * mouse cursor from the newest entry. A command on top shows the wait cursor. An empty list or a
 * dialog on top restores the default cursor. Both lookup actions run the same update, one fed by
 * "ActiveRootCommand" and one by "IDialog".
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions
{
  static class ShellEventHandlers
  {
    /// <summary>
    /// Shared by both handlers. Its last element decides the cursor.
    /// </summary>
    private static readonly List<object> m_CommandsAndDialogs = new List<object>();

    [LookupAction("ActiveRootCommand", "")]
    static LookupAction<CommandContext> action42 = (x, args) =>
    {
      if(args.NewItems != null)
      {
        m_CommandsAndDialogs.AddRange(args.NewItems);
      }

      if(args.OldItems != null)
      {
        m_CommandsAndDialogs.RemoveRange(args.OldItems);
      }

      // Example: a command starts and then a dialog opens, giving [command, dialog], so the cursor
      // is cleared. When the dialog closes, the command is last again and the wait cursor returns.
      switch(m_CommandsAndDialogs.LastOrDefault())
      {
        case CommandContext _:
          Mouse.OverrideCursor = Cursors.Wait;
          break;

        default:
          // When the last entry is of any other type, the cursor is left unchanged.
          if(m_CommandsAndDialogs.Count == 0 || m_CommandsAndDialogs.LastOrDefault() is IDialogLogic)
          {
            Mouse.OverrideCursor = null;
          }
          break;
      }
    };

    [LookupAction("IDialog", "")]
    static LookupAction<IDialogLogic> action43 = (x, args) =>
    {
      if (args.NewItems != null)
      {
        m_CommandsAndDialogs.AddRange(args.NewItems);
      }

      if (args.OldItems != null)
      {
        m_CommandsAndDialogs.RemoveRange(args.OldItems);
      }

      switch (m_CommandsAndDialogs.LastOrDefault())
      {
        case CommandContext _:
          Mouse.OverrideCursor = Cursors.Wait;
          break;

        default:
          if (m_CommandsAndDialogs.Count == 0 || m_CommandsAndDialogs.LastOrDefault() is IDialogLogic)
          {
            Mouse.OverrideCursor = null;
          }
          break;
      }
    };
  }
}
