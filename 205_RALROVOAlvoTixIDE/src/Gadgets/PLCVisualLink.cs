/*
 * Draws and stores one wire between two ports of a schema document. CalculateStroke asks the
 * parent document for a route between the ports' link points and falls back to a simple stepped
 * line; the points it sets are what SaveToXML writes as a "pts" attribute and LoadFromXML
 * restores. Highlighting can spread over the whole connection group, and junctions are created and
 * inserted through the document.
 */
using System;
using System.Drawing;
using System.Xml;
using Northwoods.Go;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
	/// <summary>
	/// A wire of the schema from an output terminal (or variable) to an input; its bends are
	/// saved as a list of points.
	/// </summary>
	public class PLCVisualLink : PLCVisualLinkBase_GO
	{
		private bool m_highlight;
		/// <summary>
		/// Red overlay drawn under the wire while m_highlight is set; its width is what
		/// HighlightPenWidth reads and writes.
		/// </summary>
		private Pen m_highlight_pen = new Pen(Color.Red, 2);

		// The wire is routed around the boxes by the document's routing; without a route it
		// turns once halfway between its ends.
		public override void CalculateStroke()
		{
			// A link whose ends are not both schema ports gets no new stroke and keeps the points
			// it has.
			PLCVisualPortBase from = FromPort as PLCVisualPortBase, to = ToPort as PLCVisualPortBase;
			if (from == null || to == null)
				return;
			PointF a = from.GetFromLinkPoint(this), b = to.GetToLinkPoint(this);
			PointF[] route = null;
			PLCSchemaDocument doc = ParentSchemaDocument;
			if (doc != null)
			{
				doc.UpdateSchemaRoutingAlgorithm();
				route = doc.FindRoute(from.TerminalLinkDirection, to.TerminalLinkDirection, a, b);
			}
			// A route of fewer than two points counts as none; then the wire turns at the halfway
			// x, e.g. a=(0,0), b=(100,40) gives (0,0),(50,0),(50,40),(100,40).
			if (route == null || route.Length < 2)
			{
				float mid = (a.X + b.X) / 2;
				route = new PointF[] { a, new PointF(mid, a.Y), new PointF(mid, b.Y), b };
			}
			else
			{
				System.Collections.Generic.List<PointF> points = new System.Collections.Generic.List<PointF>(route);
				// The ports' own link points are added when the route does not already start and
				// end on them, so the stroke always touches both ports.
				if (points[0] != a)
					points.Insert(0, a);
				if (points[points.Count - 1] != b)
					points.Add(b);
				route = points.ToArray();
			}
			SetPoints(route);
		}

		public override void SaveToXML(XmlWriter p_xml_writer)
		{
			// Points are written as "x,y;x,y;…" through XmlConvert, so the decimal separator does
			// not depend on the culture, e.g. "10,20;50,20;50,40".
			string[] points = new string[PointsCount];
			for (int i = 0; i < PointsCount; i++)
				points[i] = XmlConvert.ToString(GetPoint(i).X) + "," + XmlConvert.ToString(GetPoint(i).Y);
			p_xml_writer.WriteAttributeString("pts", string.Join(";", points));
		}

		public override void LoadFromXML(XmlReader reader, double fileVersion)
		{
			string pts = reader.GetAttribute("pts");
			// A missing or empty attribute leaves the link's current points unchanged.
			if (string.IsNullOrEmpty(pts))
				return;
			string[] points = pts.Split(';');
			PointF[] result = new PointF[points.Length];
			for (int i = 0; i < points.Length; i++)
			{
				// A pair without a comma fails on xy[1], and a value that is not a number makes
				// XmlConvert throw, so one bad pair stops the whole load.
				string[] xy = points[i].Split(',');
				result[i] = new PointF(XmlConvert.ToSingle(xy[0]), XmlConvert.ToSingle(xy[1]));
			}
			SetPoints(result);
		}

		public override void SetGroupHightlight(bool highlighted)
		{
			PLCVisualConnectionGroup group = LinkGroup;
			if (group == null)
			{
				Highlight = highlighted;
				return;
			}
			// Every PLCVisualLink on every port of the group gets the same state; links of other
			// types are passed over.
			foreach (PLCVisualPortBase port in group.Ports)
			{
				foreach (IGoLink link in port.Links)
				{
					PLCVisualLink l = link as PLCVisualLink;
					if (l != null)
						l.Highlight = highlighted;
				}
			}
		}

		public override void UpdateLinkVisualAppearance(bool tr)
		{
			InvalidateViews();
		}

		public override bool Highlight { get { return m_highlight; } set { m_highlight = value; InvalidateViews(); } }

		public override Pen HighlightPen { get { return m_highlight_pen; } set { m_highlight_pen = value; } }

		public override float HighlightPenWidth { get { return m_highlight_pen.Width; } set { m_highlight_pen.Width = value; } }

		public override void Paint(Graphics g, GoView view)
		{
			// The overlay is drawn before the base stroke, so the normal wire stays visible on top
			// of the red one.
			if (m_highlight && PointsCount > 1)
			{
				for (int i = 1; i < PointsCount; i++)
					g.DrawLine(m_highlight_pen, GetPoint(i - 1), GetPoint(i));
			}
			base.Paint(g, view);
		}

		public override PLCJunctionPort CreateJunctionOnLink(PointF pos, float maxDelta)
		{
			return ParentSchemaDocument.CreateJunctionOnLink(this, pos, maxDelta);
		}

		public override bool InsertJunctionOnLink(PLCJunctionPort port)
		{
			PLCSchemaDocument doc = ParentSchemaDocument;
			PLCVisualPortBase to = ToPort as PLCVisualPortBase;
			if (doc == null || to == null)
				return false;
			// The link is redirected to end at the junction and a new link runs from the junction
			// to the old target; without a document or a schema target port, nothing changes and
			// false is returned.
			doc.RelinkLink(this, to, port, false);
			doc.CreateLink(port, to);
			return true;
		}

		public override PLCJunctionPort CreateJunctionOnLinkGroup(PointF pos, float maxDelta)
		{
			return CreateJunctionOnLink(pos, maxDelta);
		}
	}
}
