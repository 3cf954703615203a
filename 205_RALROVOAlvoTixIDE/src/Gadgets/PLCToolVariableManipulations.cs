/*
 * Drags a ladder variable to another field. CanStart remembers the pressed field when the schema
 * is unlocked and the field holds a variable; DoMouseUp then moves the variable GUID and its links
 * onto the field under the release point, in one transaction.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Northwoods.Go;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
	/// <summary>
	/// Moves a ladder variable with its links to an empty row of its ladder: pressed on the
	/// variable's field and released over the row.
	/// </summary>
	public class PLCToolVariableManipulations : GoTool
	{
		private PLCVisualVariableField m_field;

		public PLCToolVariableManipulations(GoView view) : base(view) { }

		private PLCVisualSchema sview { get { return View as PLCVisualSchema; } }

		private static System.Collections.Generic.List<IGoLink> ToList(PLCVisualPortBase port)
		{
			// The links are copied so the caller can relink them while the port's own link
			// collection changes.
			System.Collections.Generic.List<IGoLink> links = new System.Collections.Generic.List<IGoLink>();
			foreach (IGoLink link in port.Links)
				links.Add(link);
			return links;
		}

		public override bool CanStart()
		{
			if (sview == null || sview.SchemaLocked || LastInput.Buttons != MouseButtons.Left)
				return false;
			m_field = View.PickObject(true, false, View.FirstInput.DocPoint, false) as PLCVisualVariableField;
			// Guid.Empty marks an empty field, so only a filled field starts a drag.
			return m_field != null && m_field.VariableTerminal.VariableGuId != Guid.Empty;
		}

		public override void DoMouseUp()
		{
			PLCVisualVariableField target = View.PickObject(true, false, LastInput.DocPoint, false) as PLCVisualVariableField;
			// The target must be an empty field of the same list; any other release ends the tool
			// without a change.
			if (target != null && target.ParentList == m_field.ParentList && target.VariableTerminal.VariableGuId == Guid.Empty)
			{
				PLCVisualVariableTerminal from = m_field.VariableTerminal, to = target.VariableTerminal;
				// The GUID swap and the relinking share one transaction, recorded as
				// VariableMoved.
				StartTransaction();
				to.VariableGuId = from.VariableGuId;
				from.VariableGuId = Guid.Empty;
				// the variable's links go with it
				foreach (IGoLink link in ToList(from))
					sview.SchemaDocument.RelinkLink((IPLCVisualLinkBase)link, from, to, false);
				TransactionResult = "VariableMoved";
				StopTransaction();
			}
			StopTool();
		}
	}
}
