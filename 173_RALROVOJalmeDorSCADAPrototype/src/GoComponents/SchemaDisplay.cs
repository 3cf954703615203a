/*
 * Hosts a schema's gadgets in a GoView as BoxUI nodes on a fixed 2000×2000 document. Red lines
 * mark the project area, and the background shows the container's bitmap. Each node goes into a
 * GoLayer whose Identifier is the gadget's layer number, so layers stay sorted by that number.
 * IncludeToProject supplies the container that RefreshSchema and the drag handlers use, so it must
 * come first. During drag and drop, DragEnter adds the gadget to both the view and the container,
 * DragOver moves it, DragLeave takes it out of both, and DragDrop keeps it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Northwoods.Go;

using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets;

namespace RALROVO.JalmeDor.SCADA.Prototype.GoComponents 
{
	public class SchemaDisplay : GoView
	{
		public event EventHandler DocScaleChanged;

		const int MAXIMUM_WIDTH  = 2000;
		const int MAXIMUM_HEIGHT = 2000;

		private Point m_mousePosition;
		private GadgetsContainer m_GadgetContainer;
		private Size m_projectSize;

		bool m_showLayers;
		private GadgetBase m_dragedGadget;

		/// <summary>
		/// The setter raises DocScaleChanged after the base scale is applied, passing null event
		/// args.
		/// </summary>
		public override float DocScale
		{
			get
			{
				return base.DocScale;
			}
			set
			{
				base.DocScale = value;
				if(DocScaleChanged != null)
				{
					DocScaleChanged(this, null);
				}
			}
		}

		/// <summary>
		/// Only stored; it is copied into each BoxUI as it is added, so nodes already on the view
		/// keep their old setting.
		/// </summary>
		public bool ShowLayers
		{
			get
			{
				return m_showLayers;
			}
			set
			{
				m_showLayers = value;
			}
		}

		public SchemaDisplay()
		{
			m_dragedGadget = null;
			m_showLayers = false;
			m_mousePosition = new Point(0, 0);
			Document.Size = new SizeF(MAXIMUM_WIDTH, MAXIMUM_HEIGHT);
		}

		/// <summary>
		/// Size, background bitmap and image-change subscription are set up only when the container
		/// has a parent project; otherwise m_projectSize keeps its earlier value, which is empty on
		/// a new view.
		/// </summary>
		public void IncludeToProject(GadgetsContainer gc)
		{
			m_GadgetContainer = gc;
			if(m_GadgetContainer.ParentSchemas != null && m_GadgetContainer.ParentSchemas.ParentProject != null)
			{
				m_projectSize = m_GadgetContainer.ParentSchemas.ParentProject.Size;
				BackgroundImage = new Bitmap(m_projectSize.Width, m_projectSize.Height);
				m_GadgetContainer.PanelImageChanged += new EventHandler(m_GadgetContainer_PanelImageChanged);
				InitializeBackgroundImage();
			}
		}

		protected override void PaintBackgroundDecoration(Graphics g, RectangleF clipRect)
		{
			base.PaintBackgroundDecoration (g, clipRect);
			// Draws the right and bottom edges of the project area; for a 800×600 project, lines
			// run from (800,0) to (800,600) and from (0,600) to (800,600).
			g.DrawLine(new Pen(Brushes.Red, 3), new Point(m_projectSize.Width, 0), new Point(m_projectSize.Width, m_projectSize.Height));
			g.DrawLine(new Pen(Brushes.Red, 3), new Point(0, m_projectSize.Height), new Point(m_projectSize.Width, m_projectSize.Height));
		}

		/// <summary>
		/// Fills the project rectangle with the container's background colour, then draws the
		/// bitmap stretched to the project size or unscaled at the origin; with no loaded bitmap
		/// the existing image stays as it is.
		/// </summary>
		private void InitializeBackgroundImage()
		{
			if(m_GadgetContainer.BitmapLoaded && m_GadgetContainer.Bitmap != null)
			{
				Graphics g = Graphics.FromImage(BackgroundImage);
				if(g != null)
				{
					g.FillRegion(new SolidBrush(m_GadgetContainer.BackgroundColor),
						new Region(new Rectangle(new Point(0, 0), m_projectSize)));
					if(m_GadgetContainer.Stretch)
					{
						g.DrawImage(m_GadgetContainer.Bitmap, new Rectangle(new Point(0, 0), m_projectSize));
					}
					else
					{
						g.DrawImageUnscaled(m_GadgetContainer.Bitmap, 0, 0);
					}
				}

				Refresh();
			}
		}

		private void m_GadgetContainer_PanelImageChanged(object sender, EventArgs e)
		{
			if(m_GadgetContainer != null && m_GadgetContainer.BitmapLoaded)
			{
				InitializeBackgroundImage();
			}
		}

		/// <summary>
		/// The node is added first so it belongs to a layer; ChangeGoObjectLayer moves only objects
		/// that already have one.
		/// </summary>
		public BoxUI AddGadget(GadgetBase gadget)
		{
			BoxUI myBoxUI = new BoxUI(gadget);
			Document.Add(myBoxUI);
			PushBoxUIIntoAppropriateLayer(myBoxUI);
			myBoxUI.ShowLayers = m_showLayers;
			return myBoxUI;
		}

		public BoxUI AddAndSelectGadget(GadgetBase gadget)
		{
			BoxUI myBoxUI = AddGadget(gadget);
			myBoxUI.BringToFront();
			Selection.Add(myBoxUI);
			return myBoxUI;
		}

		public void AddSchema(GadgetsContainer gadgetsContainer)
		{
			foreach(GadgetBase gadget in gadgetsContainer)
			{
				AddGadget(gadget);				
			}
		}

		public void AddAndSelectSchema(GadgetsContainer gadgetsContainer)
		{
			foreach(GadgetBase gadget in gadgetsContainer)
			{
				AddAndSelectGadget(gadget);				
			}
		}

		/// <summary>
		/// Rebuilds every node from the container, so it needs IncludeToProject to have run first.
		/// </summary>
		public void RefreshSchema()
		{
			Document.Clear();
			AddSchema(m_GadgetContainer);
			Invalidate();
			Refresh();
		}

		/// <summary>
		/// Uses the layer whose Identifier equals the gadget's layer number. If there is none, it
		/// walks up from the bottom while identifiers are lower and inserts a new layer after the
		/// last such one. With identifiers 1, 3 and 5 and a target of 4, the walk stops at 3 and
		/// the new layer sits between 3 and 5. If the bottom layer's Identifier is null, the new
		/// layer goes just above the bottom.
		/// </summary>
		private void PushBoxUIIntoAppropriateLayer(BoxUI boxUi)
		{
			GoLayer layer;
			if((layer = Document.Layers.Find(boxUi.SchemaGadget.VisualAttributes.Layer)) != null)
			{
				if(layer != boxUi.Layer)
				{
					ChangeGoObjectLayer(layer, boxUi);
				}	
			}
			else
			{
				GoLayer candidate = Document.Layers.Bottom;
				GoLayer next;

				while(candidate != null && candidate.Identifier != null && (int)candidate.Identifier < boxUi.SchemaGadget.VisualAttributes.Layer)
				{
					next = Document.Layers.NextLayer(candidate, 1);
					if(next == null || next.Identifier == null || (int)next.Identifier >= boxUi.SchemaGadget.VisualAttributes.Layer)
					{
						break;
					}
					candidate = next;
				}

				layer = Document.Layers.CreateNewLayerAfter(candidate);
				layer.Identifier = boxUi.SchemaGadget.VisualAttributes.Layer;
				ChangeGoObjectLayer(layer, boxUi);
			}
		}

		private void ChangeGoObjectLayer(GoLayer new_layer, GoObject obj)
		{
			if(obj != null && obj.Layer != null)
			{
				obj.Layer.Remove(obj);
				new_layer.Add(obj);
			}
		}

		protected override void OnPaint (System.Windows.Forms.PaintEventArgs evt)
		{
			base.OnPaint (evt);
		}

		protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs pevent)
		{
			base.OnPaintBackground (pevent);
		}

		private void InitializeComponent()
		{
            this.SuspendLayout();
            // 
            // SchemaDisplay
            // 
            this.GridCellSizeHeight = 10F;
            this.GridCellSizeWidth = 10F;
            this.GridSnapResize = Northwoods.Go.GoViewSnapStyle.After;
            this.SheetStyle = Northwoods.Go.GoViewSheetStyle.Sheet;
            this.ShowsNegativeCoordinates = false;
            this.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
            this.ResumeLayout(false);
		}

		/// <summary>
		/// Turns the cursor into document coordinates: with client X 200, DocScale 2 and
		/// DocPosition.X 50, Geometry.X becomes 200/2+50 = 150.
		/// </summary>
		protected override void OnDragOver(DragEventArgs drgevent)
		{
			if(m_dragedGadget != null)
			{
				Point cursorPos	= PointToClient(new Point(Cursor.Position.X, Cursor.Position.Y));
				m_dragedGadget.Geometry.X = cursorPos.X / DocScale + DocPosition.X;
				m_dragedGadget.Geometry.Y = cursorPos.Y / DocScale + DocPosition.Y;

				m_dragedGadget.GadgetChanged();
			}

			base.OnDragOver (drgevent);
		}

		/// <summary>
		/// Only data carrying a GadgetBase starts a drag; the gadget joins the view and the
		/// container at once so that DragOver can move it.
		/// </summary>
		protected override void OnDragEnter(DragEventArgs drgevent)
		{
			object myObject = drgevent.Data.GetData(typeof(RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.GadgetBase));
			if(myObject != null)
			{
				Selection.Clear();
				m_dragedGadget = myObject as GadgetBase;
				AddAndSelectGadget(m_dragedGadget);

				m_GadgetContainer.AddGadget(m_dragedGadget);
			}
			
			base.OnDragEnter (drgevent);
		}

		/// <summary>
		/// Undoes DragEnter so that a gadget dragged back out leaves neither the container nor the
		/// view changed.
		/// </summary>
		protected override void OnDragLeave(EventArgs e)
		{
			if(m_dragedGadget != null)
			{
				m_GadgetContainer.RemoveGadget(m_dragedGadget);
				Document.Remove(m_dragedGadget.GoObject);
				m_dragedGadget = null;
			}
			
			base.OnDragLeave (e);
		}

		/// <summary>
		/// Dropping only forgets the reference, leaving the gadget where the last DragOver put it.
		/// </summary>
		protected override void OnDragDrop(DragEventArgs evt)
		{
			m_dragedGadget = null;
			base.OnDragDrop (evt);
		}
	}
}
