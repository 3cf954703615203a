/*
 * Moves a group of gadget views by a drag gesture, keeping the whole selection on the page and
 * snapping each item to the page grid. ApplyGesture builds the selection's bounding box and clamps
 * the drag delta against it, so every item moves by the same amount. It then snaps each shifted
 * item and flags it as moving. OnGestureCompleted commits every item's preview inside one named
 * change context.
 */
using System.Collections.Generic;
using System.Windows.Input;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Controls
{
	internal sealed class GadgetDragThumb
			: GadgetGestureThumb
	{
		/// <summary>
		/// Gives this thumb the SizeAll cursor as the default value of GestureCursorProperty for
		/// this type.
		/// </summary>
		static GadgetDragThumb()
		{
			GestureCursorProperty.OverrideMetadata(typeof(GadgetDragThumb),
				new System.Windows.FrameworkPropertyMetadata(Cursors.SizeAll));
		}

		protected override void ApplyGesture(
			IReadOnlyList<IGraphicGadgetView> items,
			double horizontalChange,
			double verticalChange)
		{
			var selection = GetBoundingRectangle(items);

			// The delta may move the box left by at most its Left edge and right by at most the
			// remaining page width. For example, with Left 10, Right 90 and width 100, deltaX is
			// clamped to the range -10 to 10.
			var minX = -selection.Left;
			var maxX = PageView.Width - selection.Right;

			var deltaX = RALROVO.Core.Utility.MathOperations.Clamp((int)horizontalChange, minX, maxX);

			var minY = -selection.Top;
			var maxY = PageView.Height - selection.Bottom;

			var deltaY = RALROVO.Core.Utility.MathOperations.Clamp((int)verticalChange, minY, maxY);

			// A grid size of zero or less reaches the snap helper as 1.
			var gridSize = System.Math.Max(PageView.GridSize, 1);

			foreach (var current in items)
			{
				// Each item is snapped on its own after the shared shift, so items can land
				// slightly apart from their exact relative offsets.
				current.Left = RALROVO.Core.Utility.PageGridHelpers.SnapEdgeToGrid(current.Left + deltaX, current.Width, gridSize, PageView.Width);
				current.Top = RALROVO.Core.Utility.PageGridHelpers.SnapEdgeToGrid(current.Top + deltaY, current.Height, gridSize, PageView.Height);
				current.Moving = true;
			}
		}

		private static Box GetBoundingRectangle(
			IReadOnlyList<IGraphicGadgetView> items)
		{
			// Every edge starts at the opposite int extreme, so the first item sets all four
			// edges. With no items the box stays at these extremes, but the apply loop then has
			// nothing to move.
			var selection = new Box
			{
				Left = int.MaxValue,
				Top = int.MaxValue,
				Right = int.MinValue,
				Bottom = int.MinValue
			};

			foreach (var item in items)
			{
				selection.Left =
					System.Math.Min(
						selection.Left,
						item.Left);

				selection.Top =
					System.Math.Min(
						selection.Top,
						item.Top);

				selection.Right =
					System.Math.Max(
						selection.Right,
						item.Right);

				selection.Bottom =
					System.Math.Max(
						selection.Bottom,
						item.Bottom);
			}

			return selection;
		}

		protected override void OnGestureCompleted(
			IReadOnlyList<IGraphicGadgetView> items)
		{
			// All commits of one drag happen inside a single change context named for the drag
			// move.
			using (new RALROVO.ApplicationModel.Infrastructure.ChangeContext("HmiGraphicEditor-DragMove"))
			{
				foreach (var current in items)
				{
					current.CommitPreview();
				}
			}
		}

		private struct Box
		{
			public int Left { get; set; }
			public int Top { get; set; }
			public int Right { get; set; }
			public int Bottom { get; set; }
		}
	}
}
