/*
 * Places selection handles around the logical selection. Each handle carries an attached
 * LocationKind that names a side, a corner or Custom. UpdateHandles walks GetHandles and, for each
 * handle, computes a translation from the selection's transformed bounds and passes its matrix to
 * the DiagramComponent. Custom handles are positioned by the overridable ComputeCustomTransform,
 * which by default returns an identity translation.
 */
using RALROVO.Diagrams.Wpf.Utilities;
using RALROVO.Diagrams.Wpf.HandlesBase;
using System.Windows;
using System.Windows.Media;

namespace RALROVO.Diagrams.Wpf.Tools
{
	public abstract class SelectionGestureBase : HandleGestureBase
	{
		#region LocationKind Attached DP

		/// <summary>
		/// Defaults to Custom, so a handle whose kind was never set goes through
		/// ComputeCustomTransform.
		/// </summary>
		public static readonly DependencyProperty LocationKindProperty =
			DependencyProperty.RegisterAttached("LocationKind", typeof(CenteredLocationKind), typeof(DependencyObject),
			new PropertyMetadata(CenteredLocationKind.Custom));

		public static CenteredLocationKind GetLocationKind(DependencyObject obj)
		{
			return (CenteredLocationKind)obj.GetValue(LocationKindProperty);
		}

		public static void SetLocationKind(DependencyObject obj, CenteredLocationKind value)
		{
			obj.SetValue(LocationKindProperty, value);
		}

		#endregion

		#region LogicalSelection Property

		protected Selection LogicalSelection
		{
			get { return this.DiagramComponent.LogicalSelection; }
		}
		#endregion

		#region VisualSelection Property

		protected SelectionOverlay VisualSelection
		{
			get
			{
				return LogicalSelection.Overlay;
			}
		}
		#endregion

		protected SelectionGestureBase()
		{
		}

		protected virtual void UpdateHandle(HandleBase hnd)
		{
			// Uses non-centered placement, so side and corner handles sit just outside the bounds.
			// The transform's Value matrix is what gets stored, and InvalidateVisual redraws the
			// handle in its new place.
			DiagramComponent.SetGeneralTransform(hnd, this.ComputeTransform(hnd, GetLocationKind(hnd), false).Value);
			hnd.InvalidateVisual();
		}

		protected Transform ComputeTransform(HandleBase hnd, CenteredLocationKind loc, bool centering)
		{
			// Stays null, and is returned as null, when there is no logical selection.
			Transform result = null;

			if (LogicalSelection != null)
			{
				if (loc == CenteredLocationKind.Custom)
				{
					result = ComputeCustomTransform(hnd);
				}
				else
				{
					Size handleSize = new Size(hnd.Width, hnd.Height);
					Size halfHandleSize = new Size(hnd.Width * 0.5, hnd.Height * 0.5);

					Rect diaBnds = LogicalSelection.TransformedSelectionBounds;
					Size diaBndsSize = diaBnds.Size;
					Size halfDiaBndsSize = new Size(diaBndsSize.Width * 0.5, diaBndsSize.Height * 0.5);

					// Starts from the top-left of the bounds, adds the offset to the chosen side
					// or corner, then subtracts part of the handle size. Example: bounds at
					// (10,20) sized 100x50 with an 8x8 handle at N give (10,20)+(50,0)=(60,20).
					// Non-centered placement subtracts (4,8), giving (56,12), so the handle rests
					// on the top edge, centered horizontally. Centered placement subtracts (4,4),
					// giving (56,16), so the handle straddles the edge. For SE, non-centered
					// placement subtracts nothing, so the handle's top-left is the corner itself.
					Vector vecTrans = (Vector)diaBnds.Location;

					switch (loc)
					{
						case CenteredLocationKind.N:
							vecTrans += new Vector(halfDiaBndsSize.Width, 0.0);
							vecTrans -= (centering) ? (Vector)halfHandleSize : new Vector(halfHandleSize.Width, handleSize.Height);
							break;
						case CenteredLocationKind.S:
							vecTrans += new Vector(halfDiaBndsSize.Width, diaBndsSize.Height);
							vecTrans -= (centering) ? (Vector)halfHandleSize : new Vector(halfHandleSize.Width, 0.0);
							break;
						case CenteredLocationKind.W:
							vecTrans += new Vector(0.0, halfDiaBndsSize.Height);
							vecTrans -= (centering) ? (Vector)halfHandleSize : new Vector(handleSize.Width, halfHandleSize.Height);
							break;
						case CenteredLocationKind.E:
							vecTrans += new Vector(diaBndsSize.Width, halfDiaBndsSize.Height);
							vecTrans -= (centering) ? (Vector)halfHandleSize : new Vector(0.0, halfHandleSize.Height);
							break;
						case CenteredLocationKind.NE:
							vecTrans += new Vector(diaBndsSize.Width, 0.0);
							vecTrans -= (centering) ? (Vector)halfHandleSize : new Vector(0.0, handleSize.Height);
							break;
						case CenteredLocationKind.NW:
							vecTrans += new Vector(0.0, 0.0);
							vecTrans -= (centering) ? (Vector)halfHandleSize : new Vector(handleSize.Width, handleSize.Height);
							break;
						case CenteredLocationKind.SE:
							vecTrans += new Vector(diaBndsSize.Width, diaBndsSize.Height);
							vecTrans -= (centering) ? (Vector)halfHandleSize : new Vector(0.0, 0.0);
							break;
						case CenteredLocationKind.SW:
							vecTrans += new Vector(0.0, diaBndsSize.Height);
							vecTrans -= (centering) ? (Vector)halfHandleSize : new Vector(handleSize.Width, 0.0);
							break;
					}

					result = new TranslateTransform(vecTrans.X, vecTrans.Y);
				}

			}

			return result;
		}

		/// <summary>
		/// Default applies no offset.
		/// </summary>
		protected virtual Transform ComputeCustomTransform(HandleBase hnd)
		{
			return new TranslateTransform();
		}

		#region IHandleProvider Members

		/// <summary>
		/// Repositions each handle from GetHandles in turn.
		/// </summary>
		public override void UpdateHandles()
		{
			foreach (HandleBase hnd in GetHandles())
			{
				UpdateHandle(hnd);
			}
		}

		#endregion

	}
}
