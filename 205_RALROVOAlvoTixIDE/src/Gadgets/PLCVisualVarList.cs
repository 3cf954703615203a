using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Northwoods.Go;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
	/// <summary>
	/// The ladder of variable fields on one side of a schema, one grid row apart, top down.
	/// </summary>
	public class PLCVisualVarList : PLCVisualGroupBase
	{
		private PLCSchemaDocument m_document;
		private Side m_side;
		private List<PLCVisualVariableField> m_fields = new List<PLCVisualVariableField>();

		public float listWidth;
		public float listHeight = 600;

		public PLCVisualVarList(PLCSchemaDocument p_document, Side p_side)
		{
			m_document = p_document;
			m_side = p_side;
			Selectable = false;
			p_document.VarsLayer.Add(this);
		}

		public Side ListSide { get { return m_side; } }

		public int Count { get { return m_fields.Count; } }

		public IEnumerable<Guid> VariableGuids
		{
			get
			{
				foreach (PLCVisualVariableField field in m_fields)
					yield return field.VariableTerminal.VariableGuId;
			}
		}

		public RectangleF VarListBodyRectangle
		{
			get { return new RectangleF(Position.X - (m_side == Side.RIGHT ? 0 : listWidth), Position.Y, listWidth, Math.Max(listHeight, FieldTop(m_fields.Count))); }
		}

		protected override RectangleF ComputeBounds()
		{
			return VarListBodyRectangle;
		}

		private float FieldTop(int index)
		{
			return Position.Y + (2 * index + 1) * 2 * m_document.ActualSchemaVisualAttributes.SchemaGridCellSize;
		}

		public PLCVisualVariableField GetVariableField(Guid guid)
		{
			return m_fields.Find(delegate(PLCVisualVariableField f) { return f.VariableTerminal.VariableGuId == guid; });
		}

		public PLCVisualVariableField GetVariableField(int index)
		{
			return index >= 0 && index < m_fields.Count ? m_fields[index] : null;
		}

		public void InsertVariable(int p_index, Guid p_variable)
		{
			PLCVisualVariableField field = new PLCVisualVariableField(this, p_variable);
			m_fields.Insert(Math.Min(p_index, m_fields.Count), field);
			Add(field);
			LayoutFields();
		}

		public void RemoveVariable(int p_index)
		{
			PLCVisualVariableField field = GetVariableField(p_index);
			if (field == null)
				return;
			m_fields.Remove(field);
			Remove(field);
			LayoutFields();
		}

		private void LayoutFields()
		{
			float cell = m_document.ActualSchemaVisualAttributes.SchemaGridCellSize;
			for (int i = 0; i < m_fields.Count; i++)
			{
				m_fields[i].VariableTerminal.Index = i;
				m_fields[i].Bounds = new RectangleF(m_side == Side.LEFT ? Position.X - listWidth : Position.X, FieldTop(i) - cell, listWidth, 2 * cell);
			}
		}

		public override void Paint(Graphics g, GoView view)
		{
			RectangleF body = VarListBodyRectangle;
			g.FillRectangle(Brushes.WhiteSmoke, body);
			float x = m_side == Side.LEFT ? body.Right : body.Left;
			g.DrawLine(Pens.DarkGray, x, body.Top, x, body.Bottom);
			base.Paint(g, view);
		}

		public override void SaveToXML(XmlWriter p_xml_writer)
		{
			p_xml_writer.WriteStartElement("vars");
			p_xml_writer.WriteAttributeString("side", m_side == Side.LEFT ? "LEFT" : "RIGHT");
			foreach (PLCVisualVariableField field in m_fields)
			{
				p_xml_writer.WriteStartElement("var");
				p_xml_writer.WriteAttributeString("guid", XmlConvert.ToString(field.VariableTerminal.VariableGuId));
				p_xml_writer.WriteEndElement();
			}
			p_xml_writer.WriteEndElement();
		}

		public override void LoadFromXML(XmlReader reader, double fileVersion)
		{
			XmlReader sub = reader.ReadSubtree();
			while (sub.Read())
			{
				if (sub.IsStartElement("var"))
				{
					Guid guid = m_document.ParentGadgetStore.GetCurrentGuid(XmlConvert.ToGuid(sub.GetAttribute("guid")));
					if (GetVariableField(guid) == null)
						InsertVariable(m_fields.Count, guid);
				}
			}
		}
	}
}
