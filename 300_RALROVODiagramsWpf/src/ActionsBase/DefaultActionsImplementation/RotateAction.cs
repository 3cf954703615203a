/*
 * Rotates started elements about a center point. StartAction first calls PushRTToPre, then stores
 * the element's general transform, exact layer bounds and RSS center. The overloads taking a point
 * replace that center, either as given or relative to the bounds. Rotate adds to the stored angle
 * and RotateAbsolute replaces it. Both rebuild the matrix from the stored starting transform, so
 * repeated calls are not stacked on an already rotated transform.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace RALROVO.Diagrams.Wpf.ActionsBase.DefaultActionsImplementation
{
	public class RotateAction : AbstractAsynchronousAction, IRotateAction
	{
		public class ObjectRotateData
		{
			private Matrix m = new Matrix();

			public readonly Matrix GeneralTransform;
			public Vector Center;
			public double Angle;
			public Vector OverallDelta;
			public Rect OriginalBB;

			public ObjectRotateData(Matrix gt, Rect origBds)
			{
				this.GeneralTransform = gt;
				this.Angle = 0;
				this.OriginalBB = origBds;
			}

			public Matrix OveralTransform
			{
				get
				{
					m.SetIdentity();

					m.Append(GeneralTransform);
					m.Translate(-Center.X, -Center.Y);
					// The angle is in radians and is converted to degrees for Matrix.Rotate.
					// Translating by -Center, rotating and translating back turns about Center; an
					// angle of π/2 turns by 90 degrees.
					m.Rotate(this.Angle * 180 / Math.PI);
					m.Translate(Center.X, Center.Y);

					return m;
				}
			}
		}

		public override ActionTarget AllowedTargets => ActionTarget.Element;

		public virtual void Rotate(DependencyObject o, double angle)
		{
			this.CheckAction(o);
			ObjectRotateData data = (ObjectRotateData)this.PerObjectState[o];

			data.Angle += angle;

			DiagramComponent.SetGeneralTransform(o, data.OveralTransform);
		}

		public virtual void RotateAbsolute(DependencyObject o, double angle)
		{
			this.CheckAction(o);
			ObjectRotateData data = (ObjectRotateData)this.PerObjectState[o];

			data.Angle = angle;

			DiagramComponent.SetGeneralTransform(o, data.OveralTransform);
		}

		public virtual void StartAction(DependencyObject o, Point center)
		{
			this.StartAction(o);

			ObjectRotateData data = (ObjectRotateData)this.PerObjectState[o];
			data.Center = (Vector)center;
		}

		/// <summary>
		/// Zde je center relativne k objektu. Pokud li 0,0 tak se jedna o levy horni roh.
		/// Pokud 0,5, 0,5 pak se jedna o stred objektu 
		/// </summary>
		/// <param name="o"></param>
		/// <param name="center"></param>
		public virtual void StartRelative(DependencyObject o, Point center)
		{
			this.StartAction(o);

			Rect r = ((ObjectRotateData)this.PerObjectState[o]).OriginalBB;
			// For example, bounds at (100, 50) sized 40×20 with center (0.5, 0.5) give a pivot at
			// (120, 60).
			Vector data = (Vector)r.Location + new Vector(center.X * r.Width, center.Y * r.Height);
			((ObjectRotateData)this.PerObjectState[o]).Center = data;
		}

		public override void StartAction(DependencyObject o)
		{
			base.StartAction(o);
			// This runs before the general transform and bounds are read, so both reflect the
			// element after this call.
			TransformationsHelper.PushRTToPre(o);
			Rect originalBb = TransformationsHelper.ComputeBounds(o, TransformationsHelper.CoordinatesFrameType.Layer,
				TransformationsHelper.BoundingBoxAccuracyType.Exact);

			var originalData =
				new ObjectRotateData(DiagramComponent.GetGeneralTransform(o), originalBb);
			originalData.Center = DiagramComponent.GetRSSCenter(o);

			this.PerObjectState[o] = originalData;
		}
	}
}
