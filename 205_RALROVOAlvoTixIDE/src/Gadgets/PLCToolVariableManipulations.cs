using System;
using System.Drawing;
using System.Windows.Forms;
using Northwoods.Go;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
	/// <summary>
	/// Draws a link from a ladder variable's terminal: released over a box terminal, the variable
	/// is linked to it.
	/// </summary>
	public class PLCToolVariableManipulations : GoTool
	{
		private PLCVisualVariableTerminal m_terminal;

		public PLCToolVariableManipulations(GoView view) : base(view) { }

		private PLCVisualSchema sview { get { return View as PLCVisualSchema; } }

		public override bool CanStart()
		{
			if (sview == null || sview.SchemaLocked || LastInput.Buttons != MouseButtons.Left)
				return false;
			m_terminal = View.PickObject(true, false, View.FirstInput.DocPoint, false) as PLCVisualVariableTerminal;
			return m_terminal != null;
		}

		public override void DoMouseUp()
		{
			PLCVisualPortBase target = View.PickObject(true, false, LastInput.DocPoint, false) as PLCVisualPortBase;
			if (target != null && target != m_terminal && sview.SchemaDocument.CanConnect(m_terminal, target))
				sview.SchemaDocument.CreateLink(m_terminal, target);
			StopTool();
		}
	}
}
