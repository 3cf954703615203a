/*
 * On a double click, takes the wrapped item of the first picked object whose data context is a
 * NodeView, and invokes the open-editor command on it when the command can run. The base handler
 * runs afterward in every case.
 */
using RALROVO.Core.Extensions;
using RALROVO.Diagrams.Wpf.Tools;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using System.Linq;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Views.FbdEditor.Tools
{
    public class GoToDefinitionGesture : GestureToolBase
    {
        public override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            FbdNode node = Environment.TreePickedObjects
                .Select(o => o.DataContext)
                .OfType<NodeView>()
                .Select(n => n.WrappedItem)
                .FirstOrDefault();
            if (node != null)
            {
                FbdEditorCommands.OpenEditor.InvokeIfCan(node);
            }

            base.OnMouseDoubleClick(e);
        }
    }
}
