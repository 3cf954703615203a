/*
 * Resizes started elements by setting Width, Height and translation from values captured at start.
 * StartAction stores each element's starting translation and exact layer-space bounds in an
 * ObjectResizeData. Resize adds its deltas to the stored totals, while ResizeAbsolute replaces
 * them. Both clamp the size to at least zero and the element's MinWidth and MinHeight, and change
 * nothing when the element's chained transform is not plain.
 */
using System.Windows;
using System.Windows.Media;

namespace RALROVO.Diagrams.Wpf.ActionsBase.DefaultActionsImplementation
{
	public class ResizeAction : AbstractAsynchronousAction, IResizeAction
	{
		/// <summary>
		/// Per-element state for one resize: the starting values plus the total size and position
		/// change applied so far.
		/// </summary>
		public class ObjectResizeData
		{
			private Matrix m = new Matrix();

			public readonly Matrix GeneralTransform;

			public Vector DeltaSize;
			public Vector DeltaPos;
			public Rect OriginalBB;
			public readonly Size OriginalSize;
			public readonly Vector OriginalTranslate;

			public Matrix TranslateTransform
			{
				get
				{
					m.SetIdentity();

					m.Translate(this.DeltaPos.X + this.OriginalTranslate.X, this.DeltaPos.Y + this.OriginalTranslate.Y);

					return m;
				}
			}

			public Vector Translation
			{
				get
				{
					// Example: started at translation (10, 20) with DeltaPos (-5, 0), this gives
					// (5, 20).
					return this.DeltaPos + this.OriginalTranslate;
				}
			}

			public ObjectResizeData(Vector originalTranslate, Size origSize, Rect origBounds)
			{
				this.DeltaSize = this.DeltaPos = new Vector(0.0, 0.0);
				this.OriginalBB = origBounds;
				this.OriginalSize = origSize;
				this.OriginalTranslate = originalTranslate;
			}
		}

		public const double MinimalSize = 0.00001;

		public override ActionTarget AllowedTargets => ActionTarget.Element;

		public void Resize(DependencyObject o, Vector deltaSize, Vector deltaPos)
		{
			this.CheckAction(o);

			FrameworkElement representant = o as FrameworkElement;

			if (representant != null && TestResizeAllowed(o))
			{
				ObjectResizeData data = (ObjectResizeData)this.PerObjectState[o];

				// Deltas accumulate, so each call is relative to the previous one, while the size
				// is always computed from the original.
				deltaSize += data.DeltaSize;
				deltaPos += data.DeltaPos;

				// Shrinking is capped at the original size: with width 40 and an accumulated delta
				// of -60, the delta becomes -40, giving width 0.
				deltaSize.X = -deltaSize.X > data.OriginalSize.Width ? -data.OriginalSize.Width : deltaSize.X;
				deltaSize.Y = -deltaSize.Y > data.OriginalSize.Height ? -data.OriginalSize.Height : deltaSize.Y;

				// The minimums apply next: with width 40 and MinWidth 10, a delta of -40 is raised
				// to -30, giving width 10.
				if (deltaSize.X + data.OriginalSize.Width < representant.MinWidth)
					deltaSize.X = -data.OriginalSize.Width + representant.MinWidth;

				if (deltaSize.Y + data.OriginalSize.Height < representant.MinHeight)
					deltaSize.Y = -data.OriginalSize.Height + representant.MinHeight;

				data.DeltaSize = deltaSize;
				data.DeltaPos = deltaPos;

				TransformationsHelper.TranslationSet(o, data.Translation, TransformationsHelper.CoordinatesFrameType.Parent);
				representant.Width = data.OriginalSize.Width + data.DeltaSize.X;
				representant.Height = data.OriginalSize.Height + data.DeltaSize.Y;
			}
		}

		public void ResizeAbsolute(DependencyObject o, Vector deltaSizeAbs, Vector deltaPosAbs)
		{
			this.CheckAction(o);

			FrameworkElement representant = o as FrameworkElement;

			if (representant != null && TestResizeAllowed(o))
			{
				ObjectResizeData data = (ObjectResizeData)this.PerObjectState[o];

				// Same clamping as Resize, but the deltas replace the stored totals instead of
				// adding to them.
				deltaSizeAbs.X = -deltaSizeAbs.X > data.OriginalSize.Width ? -data.OriginalSize.Width : deltaSizeAbs.X;
				deltaSizeAbs.Y = -deltaSizeAbs.Y > data.OriginalSize.Height ? -data.OriginalSize.Height : deltaSizeAbs.Y;

				if (deltaSizeAbs.X + data.OriginalSize.Width < representant.MinWidth)
					deltaSizeAbs.X = -data.OriginalSize.Width + representant.MinWidth;

				if (deltaSizeAbs.Y + data.OriginalSize.Height < representant.MinHeight)
					deltaSizeAbs.Y = -data.OriginalSize.Height + representant.MinHeight;

				data.DeltaSize = deltaSizeAbs;
				data.DeltaPos = deltaPosAbs;

				TransformationsHelper.TranslationSet(o, data.Translation, TransformationsHelper.CoordinatesFrameType.Parent);
				representant.Width = data.OriginalSize.Width + data.DeltaSize.X;
				representant.Height = data.OriginalSize.Height + data.DeltaSize.Y;
			}
		}

		public Size GetOriginalSize(DependencyObject o)
		{
			return ((ObjectResizeData)this.PerObjectState[o]).OriginalSize;
		}

		public Vector GetOriginalPos(DependencyObject o)
		{
			return ((ObjectResizeData)this.PerObjectState[o]).OriginalTranslate;
		}

		private bool TestResizeAllowed(DependencyObject o)
		{
			Matrix frameTransform;
			TransformationsHelper.GetObjectChainedTransform(o, out frameTransform);
			// Resizing is skipped unless the chained transform has a unit determinant and a unit
			// diagonal. For example, an element rotated 30 degrees has M11 below 1, and one scaled
			// by 2 has determinant 4, so the call returns silently.
			if (frameTransform.Determinant != 1.0 ||
				frameTransform.M11 != 1.0 ||
				frameTransform.M22 != 1.0)
			{
				return false;
			}
			return true;
		}

		private double ComputeOffset(double oldSize, double newSize, double relCenter)
		{
			return relCenter * oldSize - relCenter * newSize;
		}

		public override void StartAction(DependencyObject o)
		{
			base.StartAction(o);

			FrameworkElement representant = o as FrameworkElement;

			// The size of these layer-space bounds becomes the reference size, rather than the
			// element's Width and Height.
			Rect originalBB = TransformationsHelper.ComputeBounds(o, TransformationsHelper.CoordinatesFrameType.Layer,
				TransformationsHelper.BoundingBoxAccuracyType.Exact);

			var originalData = new ObjectResizeData(DiagramComponent.GetTranslation(o), originalBB.Size,
				originalBB);

			// Replaces the null placeholder stored by base.StartAction.
			this.PerObjectState[o] = originalData;
		}
	}
}
