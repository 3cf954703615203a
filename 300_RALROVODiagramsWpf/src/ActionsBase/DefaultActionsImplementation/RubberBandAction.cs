/*
 * Draws a selection rectangle on the component's tool overlay during a drag. StartAction sets a
 * flag; the next DoRubberBand call records the anchor and adds the shape to the overlay. Each call
 * then rebuilds the rectangle between the anchor and the current point, maps it through the
 * diagram tree's matrix and sizes the shape. EndAction empties the extent and removes the shape.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using RALROVO.Diagrams.Wpf.ActionsBase.DefaultActionsImplementation;
using System.Windows.Shapes;
using System.Windows.Media;

namespace RALROVO.Diagrams.Wpf.ActionsBase.DefaultActionsImplementation
{
	public class RubberBandAction : AbstractDiagramAction, IRubberBandAction
	{
		private List<FrameworkElement> m_PickedObjects = new List<FrameworkElement>();

		private Rect m_rubberBandRect;

		/// <summary>
		/// Set by StartAction so the next DoRubberBand call takes its point as the anchor.
		/// </summary>
		private bool started;

		private SelectionRectangle m_rubberBand;

		// point da zaezaciku rubberbandu
		private Point m_MouseDownPos;

		public override void StartAction(DependencyObject o)
		{
			this.started = true;
			base.StartAction(o);
		}

		/// <summary>
		/// Rubber band relativne k DiagramWindow
		/// </summary>
		/// <param name="o"></param>
		/// <param name="pos"></param>
		public void DoRubberBand(DependencyObject o, Point pos)
		{
			this.CheckAction(o);

			if (this.started)
			{
				this.started = false;
				this.m_MouseDownPos = pos;

				if (!ToolOverlay.Children.Contains(m_rubberBand))
					this.DiagramComponent.ToolOverlay.AddElement(m_rubberBand);

				m_rubberBand.Width = 0;
				m_rubberBand.Height = 0;
			}

			// Building a Rect from two corners normalizes their order, so dragging from (50, 50)
			// to (20, 30) gives X 20, Y 30, width 30 and height 20.
			this.m_rubberBandRect = new Rect(pos, this.m_MouseDownPos);
			Matrix m = new Matrix();
			m.Translate(this.m_rubberBandRect.X, this.m_rubberBandRect.Y);
			// The rect's own offset comes first, so transforming the local corners (0, 0) and
			// (width, height) yields the overlay-space top-left and bottom-right.
			m.Append(TransformationsHelper.GetMatrixFromDiagramTree(this.DiagramComponent));

			Point p1 = m.Transform(new Point(0, 0));
			Point p2 = m.Transform(new Point(this.m_rubberBandRect.Width, this.m_rubberBandRect.Height));

			DiagramComponent.SetTranslation(this.m_rubberBand, (Vector)p1);
			this.m_rubberBand.Width = (p2 - p1).X;
			this.m_rubberBand.Height = (p2 - p1).Y;
		}

		public void Cancel(DependencyObject o)
		{
			this.CheckAction(o);
			throw new Exception("This method is deprecated");
		}

		public Rect RubberBandExtent => m_rubberBandRect;

		public override void EndAction(DependencyObject o)
		{
			// Cleared so that RubberBandExtent reads Rect.Empty once the action has ended.
			this.m_rubberBandRect = Rect.Empty;

			if (this.ToolOverlay.Children.Contains(this.m_rubberBand))
			{
				this.ToolOverlay.RemoveElement(this.m_rubberBand);
			}

			base.EndAction(o);
		}

		public RubberBandAction()
		{
			this.m_rubberBand = new SelectionRectangle();
		}
	}

	class SelectionRectangle : Shape
	{
		private Pen m_Pen;
		private double m_Radius;
		private Rect m_Rect;

		public SelectionRectangle()
		{
			this.m_Rect = Rect.Empty;
			this.Fill = (Brush)Brushes.Bisque.Clone();
			this.Fill.Opacity = 0.2;
			this.m_Pen = new Pen(Brushes.Black, 1.0);
			this.m_Radius = 5;
		}

		protected override Size MeasureOverride(Size constraint)
		{
			// Measures only as large as the pen, leaving the size to the explicit Width and Height
			// set by DoRubberBand.
			return new Size(this.m_Pen.Thickness, this.m_Pen.Thickness);
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			// Insets by half the pen so the stroke stays inside the arranged size: a 30×20 slot
			// with a 1-pixel pen gives a 29×19 rect at (0.5, 0.5).
			double offset = m_Pen.Thickness * 0.5;
			this.m_Rect = new Rect(offset, offset,
				Math.Max(0.0, finalSize.Width - this.m_Pen.Thickness),
				Math.Max(0.0, finalSize.Height - this.m_Pen.Thickness));

			return finalSize;
		}

		protected override Geometry DefiningGeometry => new RectangleGeometry(this.m_Rect, this.m_Radius, this.m_Radius);

		protected override void OnRender(DrawingContext drawingContext)
		{
			drawingContext.DrawRoundedRectangle(this.Fill, this.m_Pen, this.m_Rect, this.m_Radius, this.m_Radius);
		}

		protected override Geometry GetLayoutClip(Size layoutSlotSize)
		{
			if (!this.ClipToBounds)
				return null;
			return base.GetLayoutClip(layoutSlotSize);
		}
	}
}
