/*
 * Keeps one side's column of variable rows for a schema document. Each row is a
 * PLCVisualVariableField whose VariableTerminal holds a variable GUID or Guid.Empty. The list adds
 * itself to the document's VarsLayer and starts with 25 empty rows. Rows are appended, inserted or
 * trimmed from the bottom, and each of these changes ends in LayoutFields, which stacks the rows,
 * renumbers their terminals' Index and recomputes Bounds. SaveToXML writes the row count and the
 * used rows by index, and LoadFromXML rebuilds that many rows and places those variables again.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Northwoods.Go;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
	/// <summary>
	/// The ladder on one side of a schema: a column of variable rows, each a field that holds a
	/// variable or stays empty. Its bounds take the body (listWidth wide, the names) and the
	/// terminal lines toward the schema.
	/// </summary>
	public class PLCVisualVarList : PLCVisualGroupBase
	{
		private const int InitialRows = 25;

		private PLCSchemaDocument m_document;
		private Side m_side;
		/// <summary>
		/// Row order is display order. A row's position here becomes its terminal's Index in
		/// LayoutFields.
		/// </summary>
		private List<PLCVisualVariableField> m_fields = new List<PLCVisualVariableField>();
		/// <summary>
		/// Width of the body only; the terminal lines add LineLength to the full width.
		/// </summary>
		private float m_list_width;

		public PLCVisualVarList(PLCSchemaDocument p_document, Side p_side)
		{
			m_document = p_document;
			m_side = p_side;
			Selectable = false;
			m_list_width = p_document.ActualSchemaVisualAttributes.varListInicialSize;
			p_document.VarsLayer.Add(this);
			AddEmptyVariablesFields(InitialRows);
		}

		public Side ListSide { get { return m_side; } }

		public int Count { get { return m_fields.Count; } }

		public float listWidth
		{
			get { return m_list_width; }
			set { m_list_width = value; LayoutFields(); }
		}

		private float LineLength { get { return m_document.ActualSchemaVisualAttributes.variableTerminalLineLength; } }

		private float RowHeight { get { return m_document.ActualSchemaVisualAttributes.variableHeight; } }

		public IEnumerable<Guid> VariableGuids
		{
			get
			{
				foreach (PLCVisualVariableField f in m_fields)
				{
					// Yields only used rows, top to bottom, and skips rows holding Guid.Empty.
					if (f.VariableTerminal.VariableGuId != Guid.Empty)
						yield return f.VariableTerminal.VariableGuId;
				}
			}
		}

		public RectangleF VarListBodyRectangle
		{
			get
			{
				RectangleF b = Bounds;
				// A left list has its body at its left edge and its lines to the right, toward the
				// schema. A right list's body starts LineLength in, after its lines.
				return new RectangleF(m_side == Side.LEFT ? b.Left : b.Left + LineLength, b.Top, m_list_width, b.Height);
			}
		}

		protected override RectangleF ComputeBounds()
		{
			// An empty list is still one row tall. With RowHeight 20, 25 rows give a height of 500
			// and zero rows give 20.
			return new RectangleF(base.Bounds.Location, new SizeF(m_list_width + LineLength, Math.Max(1, m_fields.Count) * RowHeight));
		}

		public PLCVisualVariableField GetVariableField(Guid guid)
		{
			// Returns the first row holding that GUID, or null; asking for Guid.Empty returns the
			// first empty row.
			return m_fields.Find(delegate(PLCVisualVariableField f) { return f.VariableTerminal.VariableGuId == guid; });
		}

		public PLCVisualVariableField GetVariableField(int index)
		{
			return index >= 0 && index < m_fields.Count ? m_fields[index] : null;
		}

		// the row at p_index gets the variable; a used row is pushed down by a new one
		public void InsertVariable(int p_index, Guid p_variable)
		{
			// With rows [A, B] and p_index 1, B is used, so a new row is inserted at 1 and B moves
			// to 2. With p_index 5 and two rows, a row is appended at 2. An empty row at p_index
			// is reused without inserting.
			if (p_index >= m_fields.Count || m_fields[p_index].VariableTerminal.VariableGuId != Guid.Empty)
			{
				PLCVisualVariableField field = new PLCVisualVariableField(this);
				m_fields.Insert(Math.Min(p_index, m_fields.Count), field);
				Add(field);
			}
			// After an insert, Math.Min maps an index past the end onto the row just appended.
			m_fields[Math.Min(p_index, m_fields.Count - 1)].VariableTerminal.VariableGuId = p_variable;
			LayoutFields();
		}

		public int FirstEmptyIndex()
		{
			int index = m_fields.FindIndex(delegate(PLCVisualVariableField f) { return f.VariableTerminal.VariableGuId == Guid.Empty; });
			// When every row is used the result is Count, which InsertVariable turns into a new
			// last row.
			return index < 0 ? m_fields.Count : index;
		}

		// the row stays, empty
		public void RemoveVariable(int p_index)
		{
			PLCVisualVariableField field = GetVariableField(p_index);
			if (field != null)
				field.VariableTerminal.VariableGuId = Guid.Empty;
			InvalidateViews();
		}

		// the empty rows at the bottom
		public int GetRemovableUnusedVariablesFieldsCount()
		{
			int count = 0;
			// Counting stops at the first row from the bottom that holds a variable or still has
			// links. For [A, empty, empty with a link, empty, empty] the result is 2.
			for (int i = m_fields.Count - 1; i >= 0 && m_fields[i].VariableTerminal.VariableGuId == Guid.Empty && m_fields[i].VariableTerminal.LinksCount == 0; i--)
				count++;
			return count;
		}

		public void TrimToUsedVariablesFields(int p_count)
		{
			// Never removes more than the free tail, so used or linked rows survive whatever
			// p_count is.
			int count = Math.Min(p_count, GetRemovableUnusedVariablesFieldsCount());
			for (int i = 0; i < count; i++)
			{
				PLCVisualVariableField field = m_fields[m_fields.Count - 1];
				m_fields.Remove(field);
				Remove(field);
			}
			LayoutFields();
		}

		public void AddEmptyVariablesFields(int p_count)
		{
			for (int i = 0; i < p_count; i++)
			{
				PLCVisualVariableField field = new PLCVisualVariableField(this);
				m_fields.Add(field);
				Add(field);
			}
			LayoutFields();
		}

		private void LayoutFields()
		{
			// Rows are placed from the current Bounds origin before Bounds is recomputed, so after
			// Left is moved a layout puts the rows under the new position.
			PointF origin = Bounds.Location;
			for (int i = 0; i < m_fields.Count; i++)
			{
				// Renumbering keeps each terminal's Index equal to its row after inserts and
				// trims; OnMenuCommand of the variable terminal reads Index to find its row.
				m_fields[i].VariableTerminal.Index = i;
				m_fields[i].Bounds = new RectangleF(origin.X, origin.Y + i * RowHeight, m_list_width + LineLength, RowHeight);
			}
			Bounds = ComputeBounds();
		}

		public override void SaveToXML(XmlWriter p_xml_writer)
		{
			p_xml_writer.WriteStartElement("vars");
			p_xml_writer.WriteAttributeString("side", m_side == Side.LEFT ? "LEFT" : "RIGHT");
			p_xml_writer.WriteAttributeString("width", XmlConvert.ToString(m_list_width));
			p_xml_writer.WriteAttributeString("x", XmlConvert.ToString(Left));
			// The full row count is saved, empty rows included, so gaps and the empty tail come
			// back on load. Only used rows get a var element.
			p_xml_writer.WriteAttributeString("rows", XmlConvert.ToString(m_fields.Count));
			for (int i = 0; i < m_fields.Count; i++)
			{
				if (m_fields[i].VariableTerminal.VariableGuId == Guid.Empty)
					continue;
				p_xml_writer.WriteStartElement("var");
				p_xml_writer.WriteAttributeString("index", XmlConvert.ToString(i));
				p_xml_writer.WriteAttributeString("guid", XmlConvert.ToString(m_fields[i].VariableTerminal.VariableGuId));
				p_xml_writer.WriteEndElement();
			}
			p_xml_writer.WriteEndElement();
		}

		public override void LoadFromXML(XmlReader reader, double fileVersion)
		{
			m_list_width = XmlConvert.ToSingle(reader.GetAttribute("width"));
			Left = XmlConvert.ToSingle(reader.GetAttribute("x"));
			int rows = XmlConvert.ToInt32(reader.GetAttribute("rows"));
			// First drops the empty, unlinked tail, then tops up to the saved row count. Rows that
			// still hold a variable stay, and InsertVariable pushes them down when a loaded
			// variable lands on them.
			TrimToUsedVariablesFields(m_fields.Count);
			if (m_fields.Count < rows)
				AddEmptyVariablesFields(rows - m_fields.Count);
			XmlReader sub = reader.ReadSubtree();
			while (sub.Read())
			{
				if (sub.IsStartElement("var"))
				{
					// The saved GUID goes through the gadget store's GetCurrentGuid before it is
					// placed at its saved row index.
					Guid guid = m_document.ParentGadgetStore.GetCurrentGuid(XmlConvert.ToGuid(sub.GetAttribute("guid")));
					InsertVariable(XmlConvert.ToInt32(sub.GetAttribute("index")), guid);
				}
			}
		}
	}
}
