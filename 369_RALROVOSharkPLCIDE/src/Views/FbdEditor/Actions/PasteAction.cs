/*
 * Pastes into an FBD diagram by running the application's shared Paste command inside a cloning
 * context, then collecting the copies that context recorded.
 */
using System.Collections.Generic;
using System.Windows;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;
using RALROVO.Diagrams.Wpf.ActionsBase;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using System.Diagnostics.CodeAnalysis;

namespace RALROVO.SharkPLC.IDE.Views.FbdEditor.Actions
{
  /// <summary>
  /// Paste action.
  /// </summary>
  [SuppressMessage(
    "StyleCop.CSharp.OrderingRules",
    "SA1201:ElementsMustAppearInTheCorrectOrder",
    Justification = "Private utils below.")]
  public class PasteAction : AbstractDiagramAction, IPasteAction
  {
        /// <summary>
        /// Paste given objects to paste target.
        /// </summary>
        /// <param name="clipboard">Clipboard object to paste.</param>
        /// <param name="o">Paste target/parent to paste.</param>
        public virtual void Paste(object clipboard, DependencyObject o)
        {
            this.CheckAction(o);
            var finalSet = new List<object>();
            // The copy map is read inside the using block, before the context is disposed.
            using (var context = new CloningContext())
            {
                // Null is passed as the command parameter, and the clipboard argument is not
                // forwarded.
                BaseCommands.Paste.InvokeIfCan(null);
                finalSet.AddRange(context.Original2CopyMap.Values);
            }
        }
  }
}
