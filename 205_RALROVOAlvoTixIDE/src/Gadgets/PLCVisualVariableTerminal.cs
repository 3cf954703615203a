/*
 * Shows the variable of one ladder row as a round black port; the GUID is Guid.Empty for an empty
 * row. The variable is looked up by GUID in the schema document's AvailableVariables each time it
 * is needed. A variable missing there shows its GUID as text and gives no port value. Direction
 * and link side come from the list that holds the row: a left-list variable is an output pointing
 * right toward the schema, and a right-list one is an input pointing left. Context menu commands
 * are raised on the schema as user actions, and two of them replace or clear the row's variable.
 */
using System;
using System.Drawing;
using System.Xml;
using Northwoods.Go;
using RALROVO.AlvoTix.IDE.GadgetVisualAttributes;
using RALROVO.AlvoTix.IDE.GadgetVisualDescriptors;
using RALROVO.EvaluationEngine.FBD.Variables;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
	/// <summary>
	/// A project variable on the left (read by the schema) or right (written by it) ladder, as a
	/// port: a left variable drives its net, a right one is driven.
	/// </summary>
	public class PLCVisualVariableTerminal : PLCVisualPort, IJanusContextMenuHandler
	{
		/// <summary>
		/// Shared by all variable terminals; when set, VariableText adds the access GUID after the
		/// name.
		/// </summary>
		public static bool ShowAddress;

		private PLCVisualVariableField m_field;
		private Guid m_variable_guid;
		private bool m_probed;

		public PLCVisualVariableTerminal(PLCVisualVariableField p_field, Guid p_variable)
		{
			m_field = p_field;
			m_variable_guid = p_variable;
			Style = GoPortStyle.Ellipse;
			Brush = Brushes.Black;
		}

		/// <summary>
		/// Setting the GUID invalidates the views so the new name is drawn.
		/// </summary>
		public Guid VariableGuId { get { return m_variable_guid; } set { m_variable_guid = value; InvalidateViews(); } }

		/// <summary>
		/// Row position, rewritten by the owning list's LayoutFields.
		/// </summary>
		public int Index { get; set; }

		public Side ParentListSide { get { return m_field.ParentList.ListSide; } }

		// a variable the project still has
		public bool Used { get { return Item != null; } }

		public IVariableAccessor Descriptor { get { return variableAccessor; } }

		public PLCVisualVariableField VariableField { get { return m_field; } }

		private VariableItem Item
		{
			get
			{
				PLCSchemaDocument doc = m_field.ParentList.ParentSchemaDocument;
				VariablesStorage storage = doc != null ? doc.AvailableVariables : null;
				// Null when the row is not in a document, the document has no storage, or the
				// storage has no item for the GUID.
				return storage != null ? storage.GetVariableItem(m_variable_guid) : null;
			}
		}

		public string VariableText
		{
			get
			{
				VariableItem item = Item;
				if (item == null)
					return m_variable_guid.ToString();
				return ShowAddress ? item.EngineVariable.Name + " (" + item.AccessGUID + ")" : item.EngineVariable.Name;
			}
		}

		#region context menu: the variable of a row

		private JanusContextMenuAdapter m_adapter;

		public JanusContextMenuAdapter Adapter
		{
			// Created on first use and kept afterwards.
			get { return m_adapter ?? (m_adapter = new JanusContextMenuAdapter(this)); }
		}

		// an action on this row's variable for the schema's window
		internal PLCUserActionsEventArgs UserAction(PLCUserActionType type)
		{
			PLCUserActionsEventArgs e = new PLCUserActionsEventArgs(type, null, null);
			PLCSchemaDocument doc = m_field.ParentList.ParentSchemaDocument;
			// The accessor is looked up only for a used row in a document; index and side are
			// always filled.
			e.ClickedVariableAccessor = m_variable_guid != Guid.Empty && doc != null ? doc.ParentGadgetStore.GetVariableAccessor(m_variable_guid) : null;
			e.ClickedVariableIndex = Index;
			e.ClickedVariableSide = ParentListSide;
			return e;
		}

		public void OnMenuPopUp(object sender, EventArgs e) { }

		public void OnMenuCommand(object sender, string e)
		{
			PLCVisualSchema schema = sender as PLCVisualSchema;
			if (schema == null)
				return;
			if (e == "SetVariable")
			{
				// SetVariable is raised even on a locked schema. Any other command stops at a
				// lock, and unknown commands stop there too.
				schema.RaiseUserAction(UserAction(PLCUserActionType.VARIABLE_LEFT_CLICKED));
				return;
			}
			if (schema.SchemaLocked || (e != "ReplaceVariable" && e != "ClearField"))
				return;
			PLCVisualVarList list = m_field.ParentList;
			int index = Index;
			if (e == "ReplaceVariable")
			{
				// the window places a new variable (its dialog filled from this one) at this row,
				// which moves this row down; the links go over to the new one
				Guid old_guid = m_variable_guid;
				// Right after raising the action, the code checks whether a different variable now
				// sits at this row's old index.
				schema.RaiseUserAction(UserAction(PLCUserActionType.CONTEXT_COMMAND_CREATE_VARIABLE));
				PLCVisualVariableField placed = list.GetVariableField(index);
				// Nothing else changes when no variable sits at the old index or it still holds
				// the old GUID: the row and its links stay.
				if (placed == null || placed.VariableTerminal.VariableGuId == old_guid)
					return;
				// Links is copied first because relinking changes this port's link collection
				// while it is being walked.
				foreach (IGoLink link in new System.Collections.Generic.List<IGoLink>(Links))
					list.ParentSchemaDocument.RelinkLink((IPLCVisualLinkBase)link, this, placed.VariableTerminal, false);
			}
			else
			{
				foreach (IGoLink link in new System.Collections.Generic.List<IGoLink>(Links))
					((IPLCVisualLinkBase)link).RemoveFromDocument();
			}
			// Index is read again instead of the saved index. After a replace, LayoutFields has
			// moved this row down, say from 3 to 4, so row 4 is emptied while the new variable
			// stays at 3. After a clear the index is unchanged.
			list.RemoveVariable(Index);
			list.ParentSchemaDocument.SchemaChanged = true;
		}

		#endregion

		public override TerminalLogicalDirection LogicalDirection
		{
			// The reverse of a box terminal: a left-list variable feeds the schema, so it is OUT.
			get { return ParentListSide == Side.LEFT ? TerminalLogicalDirection.OUT : TerminalLogicalDirection.IN; }
		}

		public override object GetPortValue()
		{
			VariableItem item = Item;
			return item != null ? item.EngineVariable : null;
		}

		public override Font PortTextFont { get { return SystemFonts.DefaultFont; } }

		public override float PortTextSize { get { return PortTextFont.Size; } }

		public override Color PortTextColor { get { return Color.Black; } }

		// a left ladder variable links toward the schema on its right
		public override Side Side
		{
			get { return ParentListSide == Side.LEFT ? Side.RIGHT : Side.LEFT; }
			// Ignored, because the side always follows the list.
			set { }
		}

		public override GoObject[] DecorationsObjects { get { return new GoObject[0]; } }

		public override PointF[] DecorationsSpots { get { return new PointF[0]; } }

		public override bool IsProbed { get { return m_probed; } set { m_probed = value; } }

		public override void VariableStateChanged(IVariableAccessor variable_accessor)
		{
			UpdatePortValue();
		}

		// links end at the terminal's schema side
		protected override void layoutPort()
		{
			// Links attach at x = Width for a left-list row and at x = 0 for a right-list row,
			// halfway down.
			endPointSpot = new PointF(ParentListSide == Side.LEFT ? Width : 0, Height / 2);
		}

		protected override void layoutDecorations() { }

		protected override void updateDecorationsAppearance() { }

		protected override void updatePortValue() { }

		protected override void updatePortText() { }
	}
}
