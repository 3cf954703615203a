/*
 * Resizes every selected, resizable gadget on a graphic editor page from the edge or corner this
 * thumb sits on, snapping edges to the page grid and keeping them on the page. The drag events
 * follow a start, delta, complete pattern: the start collects the gadgets and starts their
 * previews, each delta recomputes every gadget's rectangle on its own, and the completion commits
 * all previews in one named change context. Holding Shift during a delta asks for each gadget's
 * old width-to-height ratio to be kept.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Refactor;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Controls
{
	public class ResizeThumb : System.Windows.Controls.Primitives.Thumb
	{
		/// <summary>
		/// Static and shared by every ResizeThumb instance; it is a separate object from the
		/// DragThumb lock.
		/// </summary>
		private static readonly object locker = new object();
		private List<IGraphicGadgetView> m_CurrentItems = null;

		public ResizeThumb()
		{
			this.DragDelta += ResizeThumb_DragDelta;
			this.DragStarted += ResizeThumb_DragStarted;
			this.DragCompleted += ResizeThumb_DragCompleted;
		}

		private void ResizeThumb_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
		{
			var gadget = this.DataContext as IGraphicGadgetView;
			if (gadget == null) return;
			GraphicEditorPageView page = (gadget.ParentInfo.Parent as GraphicEditorPageView);
			lock (locker)
			{
				this.m_CurrentItems = null;

				if (!EditingModes.Default.IsCurrent())
				{
					CancelDrag();
					return;
				}

				if (page != null)
				{
					this.m_CurrentItems = page.Gadgets.OfType<IGraphicGadgetView>()
						.Where(g => g.IsSelected)
						.Where(g => g.CanBeResized)
						.ToList();
				}

				if (m_CurrentItems != null)
				{
					this.m_CurrentItems.ForEach((item) => item.StartPreview());
				}
			}

			this.Focus();
		}
		private void ResizeThumb_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
		{
			lock (locker)
			{
				if (this.m_CurrentItems != null)
				{

					using (new ChangeContext("HmiGraphicEditor-DragResize"))
					{
						m_CurrentItems.ForEach((gadget) => gadget.CommitPreview());
					}
					this.m_CurrentItems = null;
				}
			}
		}

		/// <summary>
		/// Returns the gadget's new rectangle as { left, top, width, height }, computed from its
		/// current rectangle and this delta. The alignments name the dragged edge: Top or Left
		/// moves that edge and keeps the opposite one fixed, Bottom or Right changes the size from
		/// a fixed origin, and any other alignment leaves that axis's delta at zero.
		/// </summary>
		private static int[] TryCalculateNewSize(IGraphicGadgetView control, int pageWidth, int pageHeight, int gridSize, bool aspectRatio, System.Windows.Controls.Primitives.DragDeltaEventArgs e, VerticalAlignment verticalAlignment, HorizontalAlignment horizontalAlignment)
		{
			int oldWidth = control.Width;
			int oldHeight = control.Height;
			int oldX = control.Left;
			int oldY = control.Top;
			int rightSide = (pageWidth - oldX);
			int bottomSide = (pageHeight - oldY);


			int newWidth = oldWidth;
			int newHeight = oldHeight;

			int newX = oldX;
			int newY = oldY;

			double dragDeltaHeight = 0;
			double dragDeltaWidth = 0;

			// Turns the drag into a shrink amount, where positive means smaller, capped so the
			// size cannot fall below the minimum; with oldHeight 50 and MinHeight 10, dragging the
			// top down by 60 caps the delta at 40, leaving a height of 10 before snapping.
			switch (verticalAlignment)
			{
				case VerticalAlignment.Top:
					dragDeltaHeight = Math.Min(e.VerticalChange, oldHeight - control.MinHeight);
					break;
				case VerticalAlignment.Bottom:
					dragDeltaHeight = Math.Min(-e.VerticalChange, oldHeight - control.MinHeight);
					break;
			}


			switch (horizontalAlignment)
			{
				case HorizontalAlignment.Left:
					dragDeltaWidth = Math.Min(e.HorizontalChange, oldWidth - control.MinWidth);
					break;
				case HorizontalAlignment.Right:
					dragDeltaWidth = Math.Min(-e.HorizontalChange, oldWidth - control.MinWidth);
					break;
			}

			if (aspectRatio)
			{
				// For a Shift corner drag only a height delta is kept, the smaller of the two, and
				// the width is derived from the new height further down.
				if (horizontalAlignment == HorizontalAlignment.Right)
				{
					if (verticalAlignment == VerticalAlignment.Top || verticalAlignment == VerticalAlignment.Bottom)
					{
						dragDeltaHeight = Math.Min(dragDeltaWidth, dragDeltaHeight);
						dragDeltaWidth = 0;
					}
				}
				if (horizontalAlignment == HorizontalAlignment.Left)
				{
					if (verticalAlignment == VerticalAlignment.Top || verticalAlignment == VerticalAlignment.Bottom)
					{
						dragDeltaHeight = Math.Min(dragDeltaWidth, dragDeltaHeight);
						dragDeltaWidth = 0;
					}
				}
			}

			switch (verticalAlignment)
			{
				// The bottom edge stays where it was; the top is snapped and the height follows
				// from it.
				case VerticalAlignment.Top:
					int bottom = oldY + oldHeight;
					newY = DragThumb.FitPositionToGrid((oldY + (int)dragDeltaHeight), gridSize, pageHeight, oldHeight);
					newHeight = bottom - newY;
					break;
				case VerticalAlignment.Bottom:
					// Snaps the height, then clamps it to 0 up to the space below oldY so the
					// bottom edge stays on the page.
					newHeight = (Math.Min(Math.Max(0, DragThumb.FitPositionToGrid((oldHeight - (int)dragDeltaHeight), gridSize, pageHeight, oldY)), bottomSide));
					break;
			}


			switch (horizontalAlignment)
			{
				case HorizontalAlignment.Left:
					int right = oldX + oldWidth;
					newX = DragThumb.FitPositionToGrid((oldX + (int)dragDeltaWidth), gridSize, pageWidth, oldWidth);
					newWidth = right - newX;
					break;
				case HorizontalAlignment.Right:
					// Snaps the right edge's page position rather than the width, then subtracts
					// oldX and clamps to the space right of oldX.
					newWidth = Math.Min(Math.Max(0, DragThumb.FitPositionToGrid((oldX + oldWidth - (int)dragDeltaWidth), gridSize, pageWidth, 0)) - oldX, rightSide);
					break;
			}

			// Restores the old ratio once the size has changed; a zero width or height gives a
			// ratio of -1, which skips this step.
			if (aspectRatio)
			{
				if (newHeight != oldHeight || newWidth != oldWidth)
				{
					decimal oldRatio;
					if (oldWidth == 0 || oldHeight == 0)
					{
						oldRatio = -1;
					}
					else
					{
						oldRatio = (decimal)oldWidth / (decimal)oldHeight;
					}

					decimal newRatio;
					if (newWidth == 0 || newHeight == 0)
					{
						newRatio = -1;
					}
					else
					{
						newRatio = (decimal)newWidth / (decimal)newHeight;
					}
					if ((newRatio != oldRatio) && oldRatio > 0 && newRatio > 0)
					{
						// The top and bottom rows derive the width from the height: an old 40x20
						// (ratio 2) with a new height of 30 gives a width of 60 before snapping.
						// On the left side x moves so the right edge stays at oldX + oldWidth.
						if (verticalAlignment == VerticalAlignment.Bottom)
						{
							if (horizontalAlignment == HorizontalAlignment.Right || horizontalAlignment == HorizontalAlignment.Center)
							{
								newWidth = DragThumb.FitPositionToGrid((int)(newHeight * oldRatio), gridSize, pageWidth, newX);
							}
							else
							{
								int tmpW = DragThumb.FitPositionToGrid((int)(newHeight * oldRatio), gridSize, pageWidth, newX);
								newX = oldX + (oldWidth - tmpW);
								newWidth = tmpW; ;
							}
						}
						else if (verticalAlignment == VerticalAlignment.Top)
						{
							if (horizontalAlignment == HorizontalAlignment.Right)
							{
								newWidth = DragThumb.FitPositionToGrid((int)(newHeight * oldRatio), gridSize, pageWidth, newX);
							}
							else
							{
								int tmpW = DragThumb.FitPositionToGrid((int)(newHeight * oldRatio), gridSize, pageWidth, newX);
								newX = oldX + (oldWidth - tmpW);
								newWidth = tmpW; ;
							}
						}
						else
						{
							// Any other vertical alignment derives the height from the width
							// instead, moving y unless the side is Right so the bottom edge stays
							// put.
							if (horizontalAlignment == HorizontalAlignment.Right)
							{
								newHeight = DragThumb.FitPositionToGrid((int)(newWidth / oldRatio), gridSize, pageHeight, newY);
							}
							else
							{
								int tmpH = DragThumb.FitPositionToGrid((int)(newWidth / oldRatio), gridSize, pageHeight, newY);
								newY = oldY + (oldHeight - tmpH);
								newHeight = tmpH; ;
							}
						}
						// A ratio-kept rectangle that would leave the page is rejected as a whole
						// and the old rectangle is returned, so that step changes nothing.
						if (newX < 0 || newY < 0)
						{
							return new int[]
							{
								oldX, oldY, oldWidth, oldHeight
							};
						}
						if ((newX + newWidth) > pageWidth)
						{
							return new int[]
							{
								oldX, oldY, oldWidth, oldHeight
							};
						}
						if ((newY + newHeight) > pageHeight)
						{
							return new int[]
							{
								oldX, oldY, oldWidth, oldHeight
							};
						}
					}
				}
			}

			return new int[] { newX, newY, newWidth, newHeight };
		}
		private void ResizeThumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
		{

			lock (locker)
			{
				if (!EditingModes.Default.IsCurrent())
				{
					CancelDrag();
					return;
				}

				IGraphicGadgetView control = this.DataContext as IGraphicGadgetView;
				if (control == null || m_CurrentItems == null) return;
				GraphicEditorPageView page = control.ParentInfo.Parent as GraphicEditorPageView;

				if (page != null)
				{
					int gridSize = Math.Max(1, page.GridSize);
					int pageWidth = page.Width;
					int pageHeight = page.Height;
					// Shift is read on every delta, so pressing or releasing it mid-drag switches
					// ratio keeping on or off.
					bool aspectRatio = ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift);
					// The thumb's own alignment within its parent tells which edge or corner it
					// sits on.
					HorizontalAlignment horizontalAlignment = this.HorizontalAlignment;
					VerticalAlignment verticalAlignment = this.VerticalAlignment;
					// Each gadget is resized from its own rectangle with the same delta, so a
					// multi-selection resizes together without sharing a bounding box.
					foreach (var gadget in m_CurrentItems)
					{
						int[] rectangle = TryCalculateNewSize(gadget, pageWidth, pageHeight, gridSize, aspectRatio, e,
							verticalAlignment, horizontalAlignment);
						gadget.Left = rectangle[0];
						gadget.Top = rectangle[1];
						gadget.Width = rectangle[2];
						gadget.Height = rectangle[3];
					}
				}
				e.Handled = true;
			}
		}
	}
}
