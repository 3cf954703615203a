using System;
using System.Drawing;
using System.Windows.Forms;
using Northwoods.Go;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
	/// <summary>
	/// Draws a new link from a terminal (released over another terminal it may join), or drags the
	/// segment of a link pressed on: a vertical segment moves sideways, a horizontal one up or
	/// down, so the wire stays orthogonal.
	/// </summary>
	public class PLCToolLinkModify : GoTool
	{
		private PLCVisualLink m_link;
		private int m_segment;
		private PLCVisualPortBase m_port;
		private GoStroke m_feedback;

		public PLCToolLinkModify(GoView view) : base(view) { }

		private PLCVisualSchema sview { get { return View as PLCVisualSchema; } }

		public override bool CanStart()
		{
			if (sview == null || sview.SchemaLocked || LastInput.Buttons != MouseButtons.Left)
				return false;
			m_port = View.PickObject(true, false, View.FirstInput.DocPoint, false) as PLCVisualPortBase;
			if (m_port != null)
				return true;
			PointF nearest;
			m_link = sview.SchemaDocument.FindNearestPointOnLink(sview.SchemaDocument.LinksLayer, View.FirstInput.DocPoint, 3, out nearest, out m_segment) as PLCVisualLink;
			// the first and last segments stay on their terminals
			return m_link != null && m_segment > 0 && m_segment < m_link.PointsCount - 2;
		}

		public override void Start()
		{
			StartTransaction();
			if (m_port != null)
			{
				m_feedback = new GoStroke();
				m_feedback.AddPoint(m_port.GetFromLinkPoint(null));
				m_feedback.AddPoint(View.FirstInput.DocPoint);
				sview.SchemaManipulatorLayer.Add(m_feedback);
			}
		}

		public override void DoMouseMove()
		{
			if (m_port != null)
			{
				m_feedback.SetPoint(1, LastInput.DocPoint);
				return;
			}
			PointF p = sview.SchemaDocument.AlignPointWithGrid(LastInput.DocPoint);
			PointF a = m_link.GetPoint(m_segment), b = m_link.GetPoint(m_segment + 1);
			if (a.X == b.X)
			{
				m_link.SetPoint(m_segment, new PointF(p.X, a.Y));
				m_link.SetPoint(m_segment + 1, new PointF(p.X, b.Y));
			}
			else
			{
				m_link.SetPoint(m_segment, new PointF(a.X, p.Y));
				m_link.SetPoint(m_segment + 1, new PointF(b.X, p.Y));
			}
			TransactionResult = "LinkModified";
		}

		public override void DoMouseUp()
		{
			if (m_port != null)
			{
				m_feedback.Remove();
				PLCVisualPortBase target = View.PickObject(true, false, LastInput.DocPoint, false) as PLCVisualPortBase;
				if (target != null && target != m_port && sview.SchemaDocument.CanConnect(m_port, target))
				{
					sview.SchemaDocument.CreateLink(m_port, target);
					TransactionResult = "LinkCreated";
				}
				m_port = null;
			}
			StopTransaction();
			StopTool();
		}
	}
}
