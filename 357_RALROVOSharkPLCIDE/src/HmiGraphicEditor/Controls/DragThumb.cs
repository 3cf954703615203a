/*
 * Drags every selected gadget on a graphic editor page as one group and snaps each one to the page
 * grid. A drag start collects the selected gadget views of the thumb's page and starts their
 * previews. Each delta moves them by a clamped, truncated offset, and the drag end commits the
 * previews inside one named change context. The list kept between these events is the only state a
 * drag needs; it stays null outside the default editing mode, so later deltas and the completion
 * then do nothing.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls.Primitives;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Controls
{
	public class DragThumb : System.Windows.Controls.Primitives.Thumb
	{
		/// <summary>
		/// Static, so one lock is shared by every DragThumb instance, not only this one.
		/// </summary>
		private static readonly object locker = new object();
		private List<IGraphicGadgetView> m_CurrentItems = null;

		public DragThumb()
		{
			this.DragDelta += DragThumb_DragDelta;
			this.DragStarted += DragThumb_DragStarted;
			this.DragCompleted += DragThumb_DragCompleted;
		}

		private void DragThumb_DragStarted(object sender, DragStartedEventArgs e)
		{
			var gadget = this.DataContext as IGraphicGadgetView;
			if (gadget == null) return;
			GraphicEditorPageView page = (gadget.ParentInfo.Parent as GraphicEditorPageView);

			lock (locker)
			{
				this.m_CurrentItems = null;

				// Outside the default editing mode the drag is cancelled and the list stays null,
				// so DragDelta and DragCompleted find nothing to move or commit.
				if (!EditingModes.Default.IsCurrent())
				{
					CancelDrag();
					return;
				}

				if (page != null)
				{
					this.m_CurrentItems = page.Gadgets.OfType<IGraphicGadgetView>()
						.Where(g => g.IsSelected)
						.ToList();
				}

				if (m_CurrentItems != null)
				{
					this.m_CurrentItems.ForEach((item) => item.StartPreview());
				}
			}

			this.Focus();
		}
		private void DragThumb_DragCompleted(object sender, DragCompletedEventArgs e)
		{
			lock (locker)
			{
				if (this.m_CurrentItems != null)
				{
					// Every gadget's commit runs inside the same named change context, so the
					// group move is grouped under one name.
					using (new ChangeContext("HmiGraphicEditor-DragMove"))
					{
						m_CurrentItems.ForEach((gadget) => gadget.CommitPreview());
					}
					this.m_CurrentItems = null;
				}
			}
		}

		/// <summary>
		/// Snaps pos to a multiple of gridSize. It rounds up only when past half a cell and an
		/// element of the given size would still end within max; otherwise it rounds down, and the
		/// result is never below 0. With gridSize 10, max 100 and size 20, 13 gives 10, 17 gives 20
		/// and -3 gives 0.
		/// </summary>
		public static int FitPositionToGrid(int pos, int gridSize, int max, int size)
		{
			if (pos % gridSize != 0)
			{
				int diff = (pos / gridSize) * gridSize;
				if ((pos - diff) > (gridSize / 2m) && (diff + gridSize + size) <= max)
				{
					pos = diff + gridSize;
				}
				else
				{
					pos = diff;
				}
			}
			return Math.Max(0, pos);
		}
		private void DragThumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
		{
			lock (locker)
			{
				if (!EditingModes.Default.IsCurrent())
				{
					CancelDrag();
					return;
				}

				IGraphicGadgetView control = this.DataContext as IGraphicGadgetView;
				if (control != null && m_CurrentItems != null)
				{
					GraphicEditorPageView page = control.ParentInfo.Parent as GraphicEditorPageView;
					int minX = int.MaxValue;
					int minY = int.MaxValue;
					int maxX = int.MaxValue;
					int maxY = int.MaxValue;

					if (page != null)
					{
						int gridSize = Math.Max(page.GridSize, 1);
						if (m_CurrentItems.Count > 0)
						{
							int minPosX = int.MaxValue;
							int maxPosX = int.MinValue;
							int minPosY = int.MaxValue;
							int maxPosY = int.MinValue;
							for (int i = 0; i < m_CurrentItems.Count; i++)
							{
								int posX = m_CurrentItems[i].Left;
								int posW = m_CurrentItems[i].Width;
								int posY = m_CurrentItems[i].Top;
								int posH = m_CurrentItems[i].Height;
								if (minPosX > posX) minPosX = posX;
								if (maxPosX < (posX + posW)) maxPosX = (posX + posW);
								if (minPosY > posY) minPosY = posY;
								if (maxPosY < (posY + posH)) maxPosY = (posY + posH);
							}
							// These bounds keep the group's bounding box on the page: with items
							// spanning x 30 to 80 on a 100-wide page, the horizontal change is
							// clamped to -30..20.
							minX = -minPosX;
							minY = -minPosY;
							maxX = page.Width - maxPosX;
							maxY = page.Height - maxPosY;
						}
						int diffX = (int)Math.Truncate(e.HorizontalChange);
						int diffY = (int)Math.Truncate(e.VerticalChange);
						int newDiffX = Math.Max(minX, Math.Min(maxX, diffX));
						int newDiffY = Math.Max(minY, Math.Min(maxY, diffY));
						foreach (var gadget in m_CurrentItems.OfType<IGraphicGadgetView>())
						{
							// Each gadget is snapped on its own after the shared offset, so
							// gadgets that were off the grid line up to it.
							gadget.Left = FitPositionToGrid(gadget.Left + newDiffX, gridSize, page.Width, gadget.Width);
							gadget.Top = FitPositionToGrid(gadget.Top + newDiffY, gridSize, page.Height, gadget.Height);
							gadget.Moving = true;
						}
					}

					e.Handled = true;
				}
			}
		}
	}
}
