/*
 * On a mouse double-click whose event source is a ladder element, runs the FBD editor's
 * add-variable command if it can run, then always passes the click on to the base gesture tool.
 */
using System;
using RALROVO.Diagrams.Wpf.Diagram;
using System.Windows.Input;
using RALROVO.Diagrams.Wpf.Tools;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Views.FbdEditor.Tools
{
    public class AddGlobalVariableGesture : GestureToolBase
    {
        public override void OnMouseDoubleClick (MouseButtonEventArgs e)
        {
            if (Environment.EventSource is LadderElement)
            {
                FbdEditorCommands.AddVariable.InvokeIfCan ();
            }
            base.OnMouseDoubleClick (e);
        }
    }
}
