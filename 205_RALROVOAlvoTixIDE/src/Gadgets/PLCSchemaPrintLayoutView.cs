/*
 * Shows a schema document as a print preview with a grid of printable pages laid over it, and lets
 * the user move that grid and resize it through the print scale. The view replaces GoDiagram's
 * document extent with the schema's variable bounds. When the whole document fits on screen, it
 * paints a small cached bitmap of the document instead of the live document objects. It clamps or
 * centers scrolling and zoom around the page grid. Nested manipulators write the grid offset and
 * print scale into the shared PLCSchemaPrintLayoutData, and custom tools choose among panning and
 * manipulator actions on mouse down.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using Northwoods.Go;

using RALROVO.AlvoTix.IDE.GadgetVisualAttributes;
using RALROVO.AlvoTix.IDE.Gadgets.FUPLAEditorDesignClasses;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
  /// <summary>
  /// Read-only preview view: editing is turned off in the constructor, and interaction goes only
  /// through the manipulators in the decoration layer and the panning tool.
  /// </summary>
  public class PLCSchemaPrintLayoutView : GoView
  {
    /// <summary>
    /// While true, LimitDocScale and LimitDocPosition fit and center the view on the page grid, and
    /// mouse panning is disabled.
    /// </summary>
    public bool KeepCentered
    {
      get
      {
        return m_KeepCentered;
      }
      set
      {
        m_KeepCentered = value;
        // Centering and free panning exclude each other, so the panning tool's CanStart follows
        // the inverse of this flag.
        m_ToolPanning.Enabled = !value;
        if (KeepCentered)
        {
          // Reassigning the current values runs them back through the overridden DocScale setter
          // and GoView's position handling, so the limits are recomputed under the new mode.
          DocScale = DocScale;
          DocPosition = DocPosition;
        }
      }
    }

    // ----------------------------------------------------------------- //
    // ------------------ PRINTING LAYOUT PROPERTIES ------------------- //
    // ----------------------------------------------------------------- //

    public PLCSchemaPrintLayoutData SchemaPrintLayoutData
    {
      get
      {
        return SchemaDocument.SchemaPrintLayoutData;
      }
    }

    // ----------------------------------------------------------------- //
    // ------------------ PRIVATE DOCUMENT PROPERTIES ------------------ //
    // ----------------------------------------------------------------- //

    protected PLCSchemaDocument SchemaDocument
    {
      get
      {
        // The as-cast yields null for any other document type, which makes DocumentSize and
        // DocumentTopLeft fall back to the base values.
        return Document as PLCSchemaDocument;
      }
      set
      {
        Document = value;
      }
    }
    public GoLayer GetFirstViewLayer
    {
      get
      {
        GoLayer docbuff = null;
        // Each layer whose View is set overwrites docbuff, so the result is the last such layer in
        // enumeration order, or null if there is none.
        foreach (GoLayer _layer in Layers)
        {
          if (_layer.View != null)
            docbuff = _layer;
        }
        return docbuff;
      }
    }
    // ----------------------------------------------------------------- //
    // ------------- TAKEN OVERRIDEN DOCUMENT PROPERTIES --------------- //
    // ----------------------------------------------------------------- //

    public override System.Drawing.SizeF DocumentSize
    {
      // Sizing the document by the schema's variable bounds keeps the limits, the buffer image and
      // the corner manipulator in the same coordinate frame.
      get { return SchemaDocument != null ? SchemaDocument.SchemaVariablesBounds.Size : base.DocumentSize; }
    }
    public override System.Drawing.PointF DocumentTopLeft
    {
      get { return SchemaDocument != null ? SchemaDocument.SchemaVariablesBounds.Location : base.DocumentTopLeft; }
    }
    // ----------------------------------------------------------------- //
    // ---------------------- READ ONLY PROPERTIES --------------------- //
    // ----------------------------------------------------------------- //

    public int SchemaPagesCount
    {
      get
      {
        // For example, 3 horizontal by 2 vertical pages gives 6.
        return SchemaPrintLayoutData.HorizontalPagesCount * SchemaPrintLayoutData.VerticalPagesCount;
      }
    }
    public PLCSchemaVisualAttributes ActualSchemaVisualAttributes
    {
      get
      {
        return SchemaDocument.ActualSchemaVisualAttributes;
      }
    }

    public override GoDocument Document
    {
      get
      {
        return base.Document;
      }
      set
      {
        // Values of any other document type are ignored, and the current document stays in place.
        if (value is PLCSchemaDocument)
        {
          base.Document = value;
          
          // Rebuilding the buffer and the manipulators adds and moves view objects, which raise
          // change events; this flag keeps RaiseChanged from re-centering halfway through the
          // rebuild.
          m_SuspendAutoCenter = true;
          CreateBufferImage();
          CreateManipulators();
          m_SuspendAutoCenter = false;
          
          // Re-centering runs once, after both rebuilds, when the grid and buffer match the new
          // document.
          if (KeepCentered)
          {
            DocScale = DocScale;
            DocPosition = DocPosition;
          }
        }
      }
    }

    // ----------------------------------------------------------------- //
    // -------------------- PROTECTED ATTRIBUTES ----------------------- //
    // ----------------------------------------------------------------- //

    protected static Pen   m_PagePrintRectanglePen   = System.Drawing.Pens.Salmon;
    /// <summary>
    /// Static, so every instance of the view and every page rectangle it creates share this pen and
    /// brush.
    /// </summary>
    protected static Brush m_PagePrintRectangleBrush = new SolidBrush(System.Drawing.Color.FromArgb(50,System.Drawing.Color.Yellow));
    /// <summary>
    /// Guards CenterView against re-entry, because assigning DocPosition inside it can lead back
    /// into centering.
    /// </summary>
    bool                   m_IsCentering;

    PrintLayoutManipulator m_PrintLayoutManipulator;
    MyGoToolPanning        m_ToolPanning;
    PLCToolSelecting_PrintLayoutView
                           m_ToolSelecting;
    /// <summary>
    /// Draws into the 320x320 buffer bitmap. It is replaced each time CreateBufferImage runs.
    /// </summary>
    Graphics               m_Graphics;
    protected GoLayer      m_DecorationLayer;
    protected GoLayer      m_DocumentBufferLayer;
    /// <summary>
    /// Checked by RaiseChanged, and set around the constructor and document rebuilds.
    /// </summary>
    protected bool         m_SuspendAutoCenter;

    // ----------------------------------------------------------------- //
    // ------------------- CONSTRUCTING FROM DOCUMENT ------------------ //
    // ----------------------------------------------------------------- //

    public PLCSchemaPrintLayoutView(PLCSchemaDocument doc)
    {
      if (doc == null)
        throw new ApplicationException("error in PLCVisualSchema::PLCVisualSchema() : null in parameter...");

      // Assigning base.Document skips the override, whose rebuild would need layers and buffer
      // objects that do not exist yet.
      m_SuspendAutoCenter = true;
      base.Document = doc;

      // Everything is disabled first, then only selection is switched back on below, for the
      // decoration layer and the view.
      AllowEdit       =
      AllowInsert     =
      AllowDrop       =
      AllowDragOut    =
      AllowCopy       =
      AllowDelete     =
      AllowKey        =
      AllowLink       =
      AllowMove       =
      AllowReshape    =
      AllowResize     =
      AllowSelect     = false;

      // The decoration layer is created after the buffer layer, so manipulators paint above the
      // cached document image.
      m_DocumentBufferLayer = Layers.CreateNewLayerAfter(null);
      m_DecorationLayer     = Layers.CreateNewLayerAfter(m_DocumentBufferLayer);

      m_DecorationLayer.AllowSelect = true;
      AllowSelect = true;

      PrintScale = 1.0f;
      SmoothingMode = SmoothingMode.HighSpeed;
      ShowsNegativeCoordinates = true;
      DoubleBuffered = true;
      AutoScrollRegion = new System.Drawing.Size(100, 100);
      AutoScrollTime = 1;
      AutoPanRegion = new System.Drawing.Size(10, 10);
      // The panning tool must exist before KeepCentered is assigned at the end, because that
      // setter writes m_ToolPanning.Enabled.
      m_ToolPanning = new MyGoToolPanning(this);
      m_ToolPanning.AutoPan = false;
      MouseDownTools.Add(m_ToolPanning);
      // Added after the panning tool; MyGoToolManager scans the tools from last to first, so a
      // manipulator under the pointer wins over panning.
      MouseDownTools.Add(new MyGoToolAction(this));
      ShowHorizontalScrollBar = ShowVerticalScrollBar = GoViewScrollBarVisibility.Hide;
      DefaultTool = new MyGoToolManager(this);
      
      // Both must run before KeepCentered is set: its DocScale assignment dereferences
      // m_SchemaBufferedImage, and the limit methods read m_PrintLayoutManipulator.
      CreateManipulators();
      CreateBufferImage();
      m_SuspendAutoCenter = false;
      // Turns panning off and runs the first centering pass.
      KeepCentered = true;
    }

    protected void CreateManipulators()
    {
      // Removes the previous corner manipulator and page grid before adding fresh ones, so
      // repeated calls do not stack duplicates.
      m_DecorationLayer.Clear();
      
      // The grid object is reused across documents; its setter forwards the new data to the offset
      // manipulator and lays the pages out again.
      if (m_PrintLayoutManipulator == null)
      {
        m_PrintLayoutManipulator = new PrintLayoutManipulator(m_PagePrintRectangleBrush, m_PagePrintRectanglePen, SchemaPrintLayoutData);
      }
      else
      {
        m_PrintLayoutManipulator.SchemaPrintLayoutData = this.SchemaPrintLayoutData;
      }
      
      // The move button is hidden in this view. Dragging the grid goes through the offset
      // manipulator instead.
      m_PrintLayoutManipulator.ShowMoveButton = false;
      m_DecorationLayer.Add(m_PrintLayoutManipulator);
      
      MyCornerManipulator cm = new MyCornerManipulator();
      cm.SchemaPrintLayoutData = this.SchemaPrintLayoutData;
      m_DecorationLayer.Add(cm);
      
      cm.FixedSizeToScreen = true;
      cm.ActionEnabled = true;
      // The corner handle is placed at the point whose coordinates equal the document's width and
      // height; MyCornerManipulator scales the print size from its distance to the origin.
      cm.Location = new PointF(DocumentSize.Width, DocumentSize.Height);
      cm.AssignedCorner = FUPLAEditorDesignClasses.PLCCornerManipulator.Corner.BOTTOMRIGHT;
    }
    protected void CreateBufferImage()
    {
      // Only the old image is removed here; the new one is added below, so the buffer layer holds
      // one image at a time.
      if (m_SchemaBufferedImage != null)
        m_DocumentBufferLayer.Remove(m_SchemaBufferedImage);
      m_SchemaBufferedImage = new GoImage();
      m_SchemaBufferedImage.Visible = false;
      m_SchemaBufferedImage.Image = new System.Drawing.Bitmap(320, 320);
      m_SchemaBufferedImage.Position = DocumentTopLeft;
      m_SchemaBufferedImage.Size = DocumentSize;
      m_DocumentBufferLayer.Add(m_SchemaBufferedImage);
      m_Graphics = Graphics.FromImage(m_SchemaBufferedImage.Image);
      m_Graphics.ResetTransform();
      // Maps document units onto the bitmap. For a 1600x800 document the scale is 0.2 by 0.4, so
      // the schema fills the whole square.
      m_Graphics.ScaleTransform(320.0f / DocumentSize.Width, 320f / DocumentSize.Height);
      // The image was made invisible just above, so PaintObjects takes its normal branch and draws
      // the live document objects into the bitmap rather than the bitmap into itself.
      PaintObjects(true, false, m_Graphics, new RectangleF(PointF.Empty, DocumentSize));
    }
    protected RectangleF GetPageBorders(int vindex, int hindex)
    {
      // Indices wrap by modulo; with 3 horizontal pages 210 wide, hindex 4 maps to column 1 at x
      // 210. A page count of zero makes the integer modulo throw DivideByZeroException.
      return new RectangleF(hindex % SchemaPrintLayoutData.HorizontalPagesCount * SchemaPrintLayoutData.DocumentPageLogUnitSize.Width,
          vindex % SchemaPrintLayoutData.VerticalPagesCount * SchemaPrintLayoutData.DocumentPageLogUnitSize.Height,
          SchemaPrintLayoutData.DocumentPageLogUnitSize.Width,
          SchemaPrintLayoutData.DocumentPageLogUnitSize.Height);
    }
    public virtual void RecomputePagesLayout()
    {
      // LayoutChildren rebuilds the page rectangles from the current page counts and offset in
      // SchemaPrintLayoutData.
      m_PrintLayoutManipulator.LayoutChildren(null);
    }
    public virtual void FlushLayoutData()
    {
      // Stores the grid position relative to the document's top-left, the form LayoutChildren
      // reads back as DocumentTopLeft plus DocumentOffset.
      SchemaPrintLayoutData.DocumentOffset = VectorMath.Sub(m_PrintLayoutManipulator.Position, DocumentTopLeft);
    }
    public virtual void CenterView()
    {
      if (m_IsCentering)
        return;
      m_IsCentering = true;

      SizeF manSize = m_PrintLayoutManipulator.Bounds.Size;
      PointF docPosition = DocPosition;
      // Shifts back by half the free space so the grid sits in the middle. Grid at (0,0) sized
      // 1000x500 in an extent of 1200x800 gives a position of (-100,-150).
      if (manSize.Width > manSize.Height)
        docPosition = VectorMath.Add(m_PrintLayoutManipulator.Bounds.Location, new SizeF(-(DocExtentSize.Width - manSize.Width) * 0.5f, -(DocExtentSize.Height - manSize.Height) * 0.5f));
      else
        docPosition = VectorMath.Add(m_PrintLayoutManipulator.Bounds.Location, new SizeF(-(DocExtentSize.Width - manSize.Width) * 0.5f, -(DocExtentSize.Height - manSize.Height) * 0.5f));
      DocPosition = docPosition;
      m_IsCentering = false;
    }

    public override float DocScale
    {
      get
      {
        return base.DocScale;
      }
      set
      {
        base.DocScale = value;
        SizeF scaledDocSize = DocumentSize;
        scaledDocSize.Width *= DocScale;
        scaledDocSize.Height*= DocScale;
        // The cached image replaces the live objects only when the scaled document fits entirely
        // inside the control, e.g. 2000x1000 at scale 0.3 gives 600x300, which fits an 800x600
        // control.
        if (Height > scaledDocSize.Height && Width > scaledDocSize.Width)
        {
          m_SchemaBufferedImage.Visible = true;
          return;
        }
        m_SchemaBufferedImage.Visible = false;
      }
    }
    public override void RaiseChanged(int hint, int subhint, object x, int oldI, object oldVal, RectangleF oldRect, int newI, object newVal, RectangleF newRect)
    {
      base.RaiseChanged(hint, subhint, x, oldI, oldVal, oldRect, newI, newVal, newRect);
      // Subhint 1001 is also the value MyDocumentPosOffsetManip sends from
      // RaiseChangedBoundsEvent. Reassigning DocPosition re-applies LimitDocPosition, which
      // re-centers on the grid.
      if (subhint == 1001 &&
          KeepCentered &&
          !m_SuspendAutoCenter)
      {
        DocPosition = DocPosition;
      }
    }
    protected override void PaintView(Graphics g, RectangleF clipRect)
    {
      base.PaintView(g, clipRect);
    }
    protected override void PaintObjects(bool doc, bool view, Graphics g, RectangleF clipRect)
    {
      if(!m_SchemaBufferedImage.Visible)
      {
        base.PaintObjects(doc, view, g, clipRect);
        return;
      }
      // With the buffer image visible, only view layers are painted, buffer image included, and
      // the live document objects are skipped. A call with doc false paints nothing in this state.
      if (doc)
        base.PaintObjects(false, view, g, clipRect);
    }
    protected override void PaintPaperColor(Graphics g, RectangleF clipRect)
    {
      base.PaintPaperColor(g, clipRect);

      // Widened by half the variable-list line width, so the outer border line is not covered by
      // the black fill.
      RectangleF rect = SchemaDocument.SchemaVariablesBounds;
      rect.Height += SchemaDocument.ActualSchemaVisualAttributes.varListLineWidth / 2f;
      rect.Width += SchemaDocument.ActualSchemaVisualAttributes.varListLineWidth / 2f;
      // An infinite region minus the schema rectangle blacks out everything outside the schema
      // area.
      Region infReg = new Region();
      infReg.MakeInfinite();
      infReg.Exclude(rect);
      g.FillRegion(Brushes.Black, infReg);
    }

    public override float LimitDocScale(float s)
    {
      if (m_KeepCentered)
      {
        SizeF manSize = m_PrintLayoutManipulator.Bounds.Size;
        if (manSize.Width > manSize.Height)
        {
          if (DocExtent.Size.Width > 0)
          {
            // DocExtentSize scales by DocScale/s at the new scale. Below 1 the grid would not fit,
            // so s is shrunk until it does: scale 1, extent 800, grid 1000 wide gives scaleMod 0.8
            // and s becomes 0.8.
            float scaleMod = (DocScale / s) *
                              DocExtentSize.Width / manSize.Width;
            if (scaleMod < 1)
              s *= scaleMod;
          }
        }
        else
        {
          if (DocExtent.Size.Height > 0)
          {
            float scaleMod = (DocScale / s) *
                              DocExtentSize.Height / manSize.Height;
            if (scaleMod < 1)
              s *= scaleMod;
          }
        }
      }
      return s;
    }
    public override PointF LimitDocPosition(PointF p)
    {
      PointF realPoint = p;
      // The allowed area is the document plus the page grid, so the grid stays reachable when it
      // extends past the schema.
      RectangleF docMetrics = new RectangleF(DocumentTopLeft, DocumentSize);
      RectangleF viewPos = new RectangleF(p, DocExtentSize);
      if (m_PrintLayoutManipulator != null)
        docMetrics = RectangleF.Union(docMetrics, m_PrintLayoutManipulator.Bounds);
      if (m_KeepCentered)
      {
        SizeF manSize = m_PrintLayoutManipulator.Bounds.Size;
        if (manSize.Width > manSize.Height)
        {
          // In centered mode the requested point is ignored. The same centering formula as in
          // CenterView is used.
          realPoint = VectorMath.Add(m_PrintLayoutManipulator.Bounds.Location, new SizeF(-(DocExtentSize.Width - manSize.Width) * 0.5f, -(DocExtentSize.Height - manSize.Height) * 0.5f));
        }
        else
        {
          realPoint = VectorMath.Add(m_PrintLayoutManipulator.Bounds.Location, new SizeF(-(DocExtentSize.Width - manSize.Width) * 0.5f, -(DocExtentSize.Height - manSize.Height) * 0.5f));
        }
      }
      else
      {
        // Content wider than the view: edges are clamped so no empty band shows beside the content
        // on the left or right.
        if (docMetrics.Size.Width > viewPos.Size.Width)
        {
          if (docMetrics.Right < viewPos.Right)
            realPoint.X = docMetrics.Right - viewPos.Size.Width;
          else
            if (docMetrics.Left > viewPos.Left)
              realPoint.X = docMetrics.Left;
        }
        else
        {
          // Content narrower than the view and crossing one view edge: it is pulled fully into
          // view. E.g. content 0..500 with view starting at 100 moves the view to x 0. Content
          // that lies wholly inside or wholly outside is left as it is.
          if (docMetrics.Left <= viewPos.Left && docMetrics.Right > viewPos.Left)
            realPoint.X = docMetrics.Left;
          else
            if (docMetrics.Left <= viewPos.Right && docMetrics.Right > viewPos.Right)
              realPoint.X = docMetrics.Right - viewPos.Size.Width;
        }
        // The vertical axis follows the same rules as the horizontal one.
        if (docMetrics.Size.Height > viewPos.Size.Height)
        {
          if (docMetrics.Bottom < viewPos.Bottom)
            realPoint.Y = docMetrics.Bottom - viewPos.Size.Height;
          else
            if (docMetrics.Top > viewPos.Top)
              realPoint.Y = docMetrics.Top;
        }
        else
        {
          if (docMetrics.Top <= viewPos.Top && docMetrics.Bottom > viewPos.Top)
            realPoint.Y = docMetrics.Top;
          else
            if (docMetrics.Top <= viewPos.Bottom && docMetrics.Bottom > viewPos.Bottom)
              realPoint.Y = docMetrics.Bottom - viewPos.Size.Height;
        }
      }
      return realPoint;
    }

    bool                  m_KeepCentered;
    GoImage                m_SchemaBufferedImage;

    /// <summary>
    /// Group holding the page rectangles, the move button and the offset manipulator. Its child
    /// positions are derived from the shared PLCSchemaPrintLayoutData on each LayoutChildren call.
    /// </summary>
    public class PrintLayoutManipulator : PLCVisualGroupBase, IGoActionObject
    {
      /// <summary>
      /// Subhints sent through Changed, so observers can tell when a drag starts, when the enabled
      /// state changes and when a drag ends.
      /// </summary>
      public const int ActionActivatedHint = 10000;
      public const int ActionEnabledHint   = 10001;
      public const int ActionFinishedHint  = 10002;

      public void OnActionEnabled()
      {
        this.Changed(PrintLayoutManipulator.ActionEnabledHint, 0, null, RectangleF.Empty, 0, null, RectangleF.Empty);
        if (ActionEnabled)
        {
          // Enabled pages are drawn with a new thick yellow pen. When disabled, the pen passed to
          // the constructor is restored on each PagePrintRectangleDecor child.
          Pen pn = new Pen(System.Drawing.Color.Yellow, 10);
          foreach (GoObject obj in this)
            if (obj is FUPLAEditorDesignClasses.PagePrintRectangleDecor)
              (obj as FUPLAEditorDesignClasses.PagePrintRectangleDecor).Pen = pn;
        }
        else
          foreach (GoObject obj in this)
            if (obj is FUPLAEditorDesignClasses.PagePrintRectangleDecor)
              (obj as FUPLAEditorDesignClasses.PagePrintRectangleDecor).Pen = m_Pen;
      }
      #region Nested Types
      protected class MyDocumentPosOffsetManip : GoObject, IGoActionObject
      {
        public event GoInputEventHandler ActionAdjustedEvent;
        public event GoInputEventHandler ActionActivatedEvent;
        public event GoInputEventHandler ActionEvent;

        /// <summary>
        /// Bounds always come from the layout data, and the setter discards values, so GoDiagram
        /// cannot move or resize this object directly.
        /// </summary>
        public override System.Drawing.RectangleF Bounds
        {
          get
          {
            return new RectangleF(m_SchemaPrintLayoutData.DocumentTopLeft,
              m_SchemaPrintLayoutData.DocumentSize);
          }
          set
          {
          }
        }
        public PLCSchemaPrintLayoutData SchemaPrintLayoutData
        {
          get
          {
            return m_SchemaPrintLayoutData;
          }
          set
          {
            m_SchemaPrintLayoutData = value;

            // Sends subhint 1001, which the view answers by re-centering.
            RaiseChangedBoundsEvent();
          }
        }

        public MyDocumentPosOffsetManip(PLCSchemaPrintLayoutData data)
        {
          m_SchemaPrintLayoutData = data;
        }

        public override void Paint(Graphics g, GoView view)
        {
          // The document area is highlighted only while a drag is active.
          if (Visible && m_Active)
          {
            g.FillRectangle(Brushes.Yellow, this.Bounds);
          }
        }
        protected void RaiseChangedBoundsEvent()
        {
          Changed(1001, 0, null, RectangleF.Empty, 0, null, RectangleF.Empty);
        }
        #region IGoAction Implementation
        protected bool m_Active;
        public bool ActionActivated {
          get
          {
            return m_Active;
          }
          set
          {
            m_Active = value;
          }
        }
        /// <summary>
        /// Reports itself as enabled at all times, so PickActionObject can pick this object
        /// whenever it lies under the pointer.
        /// </summary>
        public bool ActionEnabled {
          get
          {
            return true;
          }
          set
          {
          }
        }
        /// <summary>
        /// The events are invoked without a null check, so the owning group's handlers, attached in
        /// LayoutChildren, must stay subscribed.
        /// </summary>
        public void OnAction(GoView view, GoInputEventArgs e)
        {
          ActionEvent(view, e);
          view.Cursor = Cursors.Default;
        }
        public void OnActionActivated(GoView view, GoInputEventArgs e)
        {
          ActionActivatedEvent(view, e);
          view.Cursor = Cursors.Hand;
        }
        public void OnActionAdjusted(GoView view, GoInputEventArgs e)
        {
          RaiseChangedBoundsEvent();
          ActionAdjustedEvent(view, e);
        }
        public void OnActionCancelled(GoView view)
        {
        }
        #endregion

        protected PLCSchemaPrintLayoutData m_SchemaPrintLayoutData;
      }

      public override void SaveToXML(System.Xml.XmlWriter p_xml_writer)
      {
        throw new NotSupportedException();
      }
      public override void LoadFromXML(System.Xml.XmlReader reader, double fileVersion)
      {
        throw new NotSupportedException();
      }
      /// <summary>
      /// The button hides itself for the length of a drag and shows again when the drag finishes,
      /// each phase also forwarded as an event.
      /// </summary>
      protected class MyGoButton : GoButton
      {
        public event GoInputEventHandler ActionAdjustedEvent;
        public event GoInputEventHandler ActionActivatedEvent;
        public event GoInputEventHandler ActionEvent;

        public MyGoButton()
        {
          Label.Font    = new System.Drawing.Font(new FontFamily("Arial"), 20f, GraphicsUnit.Millimeter);
        }

        public override void OnActionActivated(GoView view, Northwoods.Go.GoInputEventArgs e)
        {
          base.OnActionActivated(view, e);
          this.ActionActivatedEvent(view, e);
          view.Cursor = Cursors.Hand;
          this.Visible = false;
        }

        public override void OnActionAdjusted(GoView view, GoInputEventArgs e)
        {
          base.OnActionAdjusted(view, e);
          this.ActionAdjustedEvent(view, e);
        }

        public override void OnAction(GoView view, GoInputEventArgs e)
        {
          base.OnAction(view, e);
          this.ActionEvent(view, e);
          view.Cursor = Cursors.Default;
          this.Visible = true;
        }
      }
      #endregion

      protected Brush m_Brush;
      protected Pen m_Pen;

      MyGoButton m_MoveButton;
      MyDocumentPosOffsetManip m_SSManipulator;
      bool m_ActionActivated;
      bool m_ActionEnabled;
      PLCSchemaPrintLayoutData m_SchemaPrintLayoutData;
      PointF m_ActionStartingPoint;
      SizeF m_ActionStartingPointOffset;
      bool m_isInLayoutProcess;

      /// <summary>
      /// Chooses which corner of recb to align with the matching corner of reca, by the smallest
      /// corner-to-corner distance. Ties go to the earlier check, in the order top-left, top-right,
      /// bottom-right, bottom-left.
      /// </summary>
      protected System.Drawing.RectangleF SnapToNearestCorner(RectangleF reca, RectangleF recb)
      {
        double tlDist = VectorMath.GetEuklideanDistance(reca.Location, recb.Location);
        double trDist = VectorMath.GetEuklideanDistance(new PointF(reca.Right, reca.Top), new PointF(recb.Right, recb.Top));
        double blDist = VectorMath.GetEuklideanDistance(new PointF(reca.Left, reca.Bottom), new PointF(recb.Left, recb.Bottom));
        double brDist = VectorMath.GetEuklideanDistance(new PointF(reca.Right, reca.Bottom), new PointF(recb.Right, recb.Bottom));
        RectangleF ret = recb;
        ret.Location = reca.Location;
        double minDist = tlDist;
        if (trDist < minDist)
        {
          ret.Location = new PointF(reca.Right - ret.Width, reca.Top);
          minDist = trDist;
        }
        if (brDist < minDist)
        {
          ret.Location = new PointF(reca.Right - ret.Width, reca.Bottom - ret.Height);
          minDist = brDist;
        }
        if (blDist < minDist)
        {
          ret.Location = new PointF(reca.Left, reca.Bottom - ret.Height);
          minDist = trDist;
        }
        return ret;
      }
      /// <summary>
      /// Shifts recb as little as possible so that it covers reca on each axis, keeping its size.
      /// If recb is narrower than reca, the right-edge check runs last and aligns the right edges.
      /// </summary>
      protected RectangleF SnapToInclude(RectangleF reca, RectangleF recb)
      {
        RectangleF ret = recb;
        if(reca.Left < ret.Left)
          ret.X = reca.Left;
        if(reca.Right > ret.Right)
          ret.X = reca.Right - ret.Width;
        if (reca.Top < ret.Top)
          ret.Y = reca.Top;
        if (reca.Bottom > ret.Bottom)
          ret.Y = reca.Bottom - ret.Height;
        return ret;
      }
      #region Accessing
      /// <summary>
      /// Write-only. The move button must already exist, which LayoutChildren in the constructor
      /// ensures.
      /// </summary>
      public bool ShowMoveButton
      {
        set
        {
          m_MoveButton.Visible = value;
        }
      }
      public PLCSchemaPrintLayoutData SchemaPrintLayoutData
      {
        get
        {
          return m_SchemaPrintLayoutData;
        }
        // Updates the offset manipulator as well and lays the pages out again, so a new document's
        // page counts and offset take effect at once.
        set
        {
          m_SchemaPrintLayoutData = value;
          m_SSManipulator.SchemaPrintLayoutData = value;
          LayoutChildren(null);
        }
      }
      #endregion
      #region Constructor(s)
      public PrintLayoutManipulator(Brush br, Pen pn, PLCSchemaPrintLayoutData printLayoutData)
      {
        m_Brush = br;
        m_Pen = pn;
        m_SchemaPrintLayoutData = printLayoutData;
        // A static font, so this assignment also changes the page-number font of every
        // PagePrintRectangleDecor.
        FUPLAEditorDesignClasses.PagePrintRectangleDecor.PageNumberFont =
            new System.Drawing.Font(new FontFamily("Arial"), 72, FontStyle.Bold, GraphicsUnit.Pixel);
        LayoutChildren(null);
      }
      #endregion

      public virtual void Paint(Graphics g, RectangleF clipRect)
      {
        if (this.Visible)
        {
        }
      }
      /// <summary>
      /// A half-transparent yellow fill marks the whole grid while it is being dragged.
      /// </summary>
      public override void Paint(Graphics g, GoView view)
      {
        base.Paint(g, view);
        SolidBrush brr = new SolidBrush(Color.FromArgb(128, Color.Yellow));
        if (((IGoActionObject)this).ActionActivated)
        {
          g.FillRectangle(brr, this.Bounds);
        }
      }

      public override void LayoutChildren(GoObject childchanged)
      {
        // Adding children and setting their positions can trigger another layout; the flag turns
        // such nested calls into no-ops.
        if (!m_isInLayoutProcess)
        {
          m_isInLayoutProcess = true;

          // The grid's top-left is the document's top-left plus the stored offset, the same value
          // FlushLayoutData writes back.
          PointF startPoint = VectorMath.Add(SchemaPrintLayoutData.DocumentTopLeft, SchemaPrintLayoutData.DocumentOffset);

          // Children are created once and their event handlers attached once. Later calls only
          // reposition them.
          if (m_MoveButton == null)
          {
            m_MoveButton = new MyGoButton();
            m_MoveButton.Label.Text = "MOVE";
            m_MoveButton.Size = new SizeF(100, 100);
            Add(m_MoveButton);
            m_MoveButton.ActionAdjustedEvent += new GoInputEventHandler(m_MoveButton_ActionAdjusted);
            m_MoveButton.ActionActivatedEvent += new GoInputEventHandler(m_MoveButton_ActionActivated);
            m_MoveButton.ActionEvent += new GoInputEventHandler(m_MoveButton_Action);
          }
          m_MoveButton.Position = startPoint;

          if (m_SSManipulator == null)
          {
            m_SSManipulator = new MyDocumentPosOffsetManip(SchemaPrintLayoutData);
            Add(m_SSManipulator);
            m_SSManipulator.ActionAdjustedEvent += new GoInputEventHandler(m_SSManipulator_ActionAdjusted);
            m_SSManipulator.ActionActivatedEvent += new GoInputEventHandler(m_SSManipulator_ActionActivated);
            m_SSManipulator.ActionEvent += new GoInputEventHandler(m_SSManipulator_Action);
          }

          SizeF pageSize = SchemaPrintLayoutData.DocumentPageLogUnitSize;
          RectangleF pageRect = new RectangleF(0, 0, pageSize.Width, pageSize.Height);
          int pagecols = SchemaPrintLayoutData.HorizontalPagesCount;
          int pagerows = SchemaPrintLayoutData.VerticalPagesCount;
          ArrayList pages = new ArrayList();
          // Existing pages are collapsed and hidden first; pages not reused below stay hidden, so
          // shrinking the grid needs no removals.
          foreach (GoObject child in this) // make all existing page objects temporarily invisible
          {
            if (child is FUPLAEditorDesignClasses.PagePrintRectangleDecor)
            {
              pages.Add(child);
              child.Position = startPoint;
              child.Size = new SizeF(0, 0);
              child.Visible = false;
            }
          }
          // The row grows downward in Y: btm holds the smaller Y and top the larger, and both
          // advance by one page height per row.
          float top = startPoint.Y + pageRect.Height;
          float btm = startPoint.Y;
          float left = startPoint.X;
          float right = startPoint.X + pageRect.Width;

          IEnumerator enumer = pages.GetEnumerator();
          for (int j = 0; j < pagerows; j++)
          {
            for (int i = 0; i < pagecols; i++)
            {
              FUPLAEditorDesignClasses.PagePrintRectangleDecor pr;
              // Hidden pages are reused in order until the list runs out. After that, enumer is
              // cleared and new pages are created for the rest.
              if (enumer != null && enumer.MoveNext())
              {  // reuse next existing page object
                pr = enumer.Current as FUPLAEditorDesignClasses.PagePrintRectangleDecor;
                pr.SetSizeAndPosition(new PointF(left, btm), new PointF(right, top));
                pr.Visible = true;
                pr.Selectable = true;
                pr.HorizontalIndex = i;
                pr.VerticalIndex = j;
                // Numbers run row by row from 1. With 3 columns, the page at i 2 and j 1 gets
                // 2+1+3 = 6.
                pr.PageNumber = i + 1 + j * pagecols;
              }
              else
              {  // create and add another page object
                enumer = null;  // no longer valid
                pr = new FUPLAEditorDesignClasses.PagePrintRectangleDecor(m_Brush, m_Pen);
                this.InsertBefore(m_MoveButton, pr);   // make sure these get drawn before the manipulator
                pr.SetSizeAndPosition(new PointF(left, btm), new PointF(right, top));
                pr.Selectable = true;
                pr.Visible = true;
                pr.HorizontalIndex = i;
                pr.VerticalIndex = j;
                pr.PageNumber = i + 1 + j * pagecols;
              }
              left += pageRect.Width;
              right += pageRect.Width;
            }
            top += pageRect.Height;
            btm += pageRect.Height;
            left = startPoint.X;
            right = startPoint.X + pageRect.Width;
          }
          m_isInLayoutProcess = false;
        }
      }
      protected override RectangleF ComputeBounds() {
        return base.ComputeBounds();
      }

      public override bool OnEnterLeave(GoObject from, GoObject to, GoView view)
      {
        if (to != this)
          ActionEnabled = false;
        return base.OnEnterLeave(from, to, view);
      }
      public override bool OnMouseOver(GoInputEventArgs evt, GoView view)
      {
        // The pointer offset from the grid origin is reduced with IEEERemainder to a fraction of a
        // page, 0 to 0.5 from the nearest page line. Values below 0.05 or above 0.95 lie within 5%
        // of a page border.
        SizeF diff = VectorMath.GetManhattan(evt.DocPoint, Position);
        SizeF pageSize = SchemaPrintLayoutData.DocumentPageLogUnitSize;
        double normedMetricX = System.Math.Abs(System.Math.IEEERemainder(diff.Width, pageSize.Width));
        normedMetricX /= pageSize.Width;
        double normedMetricY = System.Math.Abs(System.Math.IEEERemainder(diff.Height, pageSize.Height));
        normedMetricY /= pageSize.Height;
        if (normedMetricX < 0.05 || normedMetricX > 0.95)
          ActionEnabled = false;
        else
          if (normedMetricY < 0.05 || normedMetricY > 0.95)
            ActionEnabled = false;
          else
            ActionEnabled = false;
        return true;
      }

      #region Button MOVE events
      void m_MoveButton_Action(object sender, GoInputEventArgs e)
      {
        ((IGoActionObject)this).ActionActivated = false;
        this.Changed(ActionFinishedHint, 0, null, RectangleF.Empty, 0, null, RectangleF.Empty);
      }
      void m_MoveButton_ActionAdjusted(object sender, GoInputEventArgs e)
      {
        // The offset captured on activation keeps the grid at the same spot relative to the
        // pointer during the drag.
        PointF ap = VectorMath.Add(e.DocPoint, m_ActionStartingPointOffset);

        // The area being checked is the document rectangle, which the grid should cover.
        RectangleF docRect = new RectangleF(m_SchemaPrintLayoutData.Document.TopLeft, m_SchemaPrintLayoutData.DocumentSize);
        RectangleF docRectOf = this.Bounds;
        docRectOf.Location = ap;
        // A grid that no longer covers the document is pushed back to cover it. Otherwise it snaps
        // to the nearest matching corner, but only within 10 units.
        if (!docRectOf.Contains(docRect))
        {
          docRectOf = SnapToInclude(docRect, docRectOf);
          ap = docRectOf.Location;
        }
        else
        {
          docRectOf = SnapToNearestCorner(docRect, docRectOf);
          if(VectorMath.GetEuklideanDistance(docRectOf.Location, ap) < 10)
            ap = docRectOf.Location;
        }
        // The layout data is updated first, so a later LayoutChildren or FlushLayoutData sees the
        // same position.
        m_SchemaPrintLayoutData.DocumentOffset = VectorMath.Sub(ap, m_SchemaPrintLayoutData.DocumentTopLeft);
        Position = ap;
      }
      void m_MoveButton_ActionActivated(object sender, GoInputEventArgs e)
      {
        ((IGoActionObject)this).ActionActivated = true;
        this.Changed(ActionActivatedHint, 0, null, RectangleF.Empty, 0, null, RectangleF.Empty);
        m_ActionStartingPoint = e.DocPoint;
        m_ActionStartingPointOffset = VectorMath.Sub(Position, e.DocPoint);
      }
      #endregion
      #region Top-Left Scaling Manipulator events
      void m_SSManipulator_Action(object sender, GoInputEventArgs e)
      {
        ((IGoActionObject)this).ActionActivated = false;
        this.Changed(ActionFinishedHint, 0, null, RectangleF.Empty, 0, null, RectangleF.Empty);
      }
      void m_SSManipulator_ActionAdjusted(object sender, GoInputEventArgs e)
      {
        // This is the grid position at activation: the start point plus the offset captured then.
        PointF loc = VectorMath.Add(m_ActionStartingPoint, m_ActionStartingPointOffset);
        // The grid moves opposite to the pointer; dragging 50 units right shifts it 50 units left.
        PointF ap = VectorMath.Sub(loc, VectorMath.Sub(e.DocPoint, m_ActionStartingPoint));
        
        RectangleF docRect = new RectangleF(m_SchemaPrintLayoutData.Document.TopLeft, m_SchemaPrintLayoutData.DocumentSize);
        RectangleF docRectOf = this.Bounds;
        docRectOf.Location = ap;
        if (!docRectOf.Contains(docRect))
        {
          docRectOf = SnapToInclude(docRect, docRectOf);
          ap = docRectOf.Location;
        }
        else
        {
          docRectOf = SnapToNearestCorner(docRect, docRectOf);
          if (VectorMath.GetEuklideanDistance(docRectOf.Location, ap) < 10)
            ap = docRectOf.Location;
        }
        Position = ap;
        m_SchemaPrintLayoutData.DocumentOffset = VectorMath.Sub(ap, m_SchemaPrintLayoutData.DocumentTopLeft);
      }
      void m_SSManipulator_ActionActivated(object sender, GoInputEventArgs e)
      {
        ((IGoActionObject)this).ActionActivated = true;
        this.Changed(ActionActivatedHint, 0, null, RectangleF.Empty, 0, null, RectangleF.Empty);
        // Same capture as for the move button, so both drags share the start point and the offset
        // fields.
        m_ActionStartingPoint = e.DocPoint;
        m_ActionStartingPointOffset = VectorMath.Sub(Position, e.DocPoint);
      }
      #endregion
      #region IGoActionObject Members
      bool IGoActionObject.ActionActivated
        {
        get
        {
          return m_ActionActivated;
        }
        set
        {
          m_ActionActivated = value;
        }
      }
      /// <summary>
      /// Each assignment calls OnActionEnabled, which raises ActionEnabledHint and swaps the page
      /// pens even when the value does not change.
      /// </summary>
      public bool ActionEnabled { 
        get
        {
          return m_ActionEnabled;
        }
        set
        {
          m_ActionEnabled = value;
          OnActionEnabled();
        }
      }
      /// <summary>
      /// The explicit interface members do nothing; drags reach this group only through its
      /// children's events.
      /// </summary>
      void IGoActionObject.OnAction(GoView view, GoInputEventArgs e)
      {
      }
      void IGoActionObject.OnActionActivated(Northwoods.Go.GoView view, GoInputEventArgs e)
      {
      }
      void IGoActionObject.OnActionAdjusted(Northwoods.Go.GoView view, GoInputEventArgs e)
      {
      }
      void IGoActionObject.OnActionCancelled(Northwoods.Go.GoView view)
      {
      }
      #endregion
    }
    /// <summary>
    /// Bottom-right handle that changes PrintScale by dragging, and zooms the view to match so the
    /// print area keeps its place on screen.
    /// </summary>
    public class MyCornerManipulator : PLCCornerManipulator, IObstacle
    {
      public PLCSchemaPrintLayoutData SchemaPrintLayoutData
      {
        get
        {
          return m_SchemaPrintLayoutData;
        }
        set
        {
          m_SchemaPrintLayoutData = value;
        }
      }
      #region Constructors
      public MyCornerManipulator()
      {
      }
      #endregion
      #region Overrides
      /// <summary>
      /// Ending the drag turns centering back on, so the view re-centers on the resized grid.
      /// </summary>
      public override void OnAction(GoView view, GoInputEventArgs e)
      {
        view.Cursor = Cursors.Default;
        (view as PLCSchemaPrintLayoutView).KeepCentered = true;
        base.OnAction(view, e);
      }
      /// <summary>
      /// Centering is switched off for the drag, so DocScale and DocPosition can follow the handle
      /// freely.
      /// </summary>
      public override void OnActionActivated(GoView view, GoInputEventArgs e)
      {
        view.Cursor = Cursors.Hand;
        m_ActionStartPointDoc = e.DocPoint;
        m_ActionStartPointView = e.ViewPoint;
        m_OriginalLocation = Location;
        (view as PLCSchemaPrintLayoutView).KeepCentered = false;
        base.OnActionActivated(view, e);
      }
      public override void OnActionAdjusted(GoView view, GoInputEventArgs e)
      {
        // pdEnd equals the pointer position. The scale factor is its distance from the origin over
        // the handle's original distance, so a handle at (1000,500) dragged to (1100,550) gives
        // 1.1.
        SizeF scaleInit = VectorMath.Sub(e.DocPoint, m_OriginalLocation);
        PointF pdEnd = VectorMath.Add(m_OriginalLocation, scaleInit);
        // A handle originally at the origin gives startD of zero and a non-finite adaptScale.
        double startD = VectorMath.GetEuklideanDistance(m_OriginalLocation, PointF.Empty);
        double endD = VectorMath.GetEuklideanDistance(pdEnd, PointF.Empty);
        float preStep = SchemaPrintLayoutData.PrintScale;
        float adaptScale = Convert.ToSingle(endD / startD);
        SchemaPrintLayoutData.PrintScale *= adaptScale;
        float hepc = SchemaPrintLayoutData.ExactHorizontalPagesCount;
        float vepc = SchemaPrintLayoutData.ExactVerticalPagesCount;
        // Ratio of the exact page count to its nearest whole number, e.g. 2.97 / 3 = 0.99.
        float postStepX = Convert.ToSingle(hepc / System.Math.Round((double)hepc));
        float postStepY = Convert.ToSingle(vepc / System.Math.Round((double)vepc));
        // Within 0.05 of a whole horizontal page count, the print scale and zoom factor are
        // divided by that ratio; otherwise the vertical count is tried. With neither, the
        // unsnapped product is kept.
        if (System.Math.Abs(hepc - System.Math.Round((double)hepc)) < 0.05f && hepc > 0.5f)
        {
          SchemaPrintLayoutData.PrintScale /= postStepX;
          adaptScale /= postStepX;
        }
        else
          if (System.Math.Abs(vepc - System.Math.Round((double)vepc)) < 0.05f && vepc > 0.5f)
          {
            SchemaPrintLayoutData.PrintScale /= postStepY;
            adaptScale /= postStepY;
          }
          else
            SchemaPrintLayoutData.PrintScale = preStep * adaptScale;
        // Page counts of 7 or more in either direction reject the step, and the previous print
        // scale is restored.
        if (SchemaPrintLayoutData.HorizontalPagesCount < 7 &&
            SchemaPrintLayoutData.VerticalPagesCount < 7)
        {
          ((view as PLCSchemaPrintLayoutView)).RecomputePagesLayout();

          // Screen offset, in pixels, of the document's top-left from the view origin before
          // zooming.
          PointF prevScreenDiff = PointF.Empty;
          prevScreenDiff.X = (SchemaPrintLayoutData.DocumentTopLeft.X - view.DocPosition.X) * view.DocScale;
          prevScreenDiff.Y = (SchemaPrintLayoutData.DocumentTopLeft.Y - view.DocPosition.Y) * view.DocScale;

          // After zooming, DocPosition is set to top-left minus the old pixel offset divided by
          // the new scale, which keeps the document's top-left at the same screen pixel.
          view.DocScale *= adaptScale;
          SizeF diff1 = VectorMath.Mul(VectorMath.Sub(PointF.Empty, prevScreenDiff),
                    new SizeF(1 / view.DocScale, 1 / view.DocScale));
          view.DocPosition = VectorMath.Add(SchemaPrintLayoutData.DocumentTopLeft, diff1);
        }
        else
          SchemaPrintLayoutData.PrintScale = preStep;

        base.OnActionAdjusted(view, e);
      }
      public override void OnActionCancelled(GoView view)
      {
        view.Cursor = Cursors.Default;
        base.OnActionCancelled(view);
      }
      /// <summary>
      /// The shape is reported as one HORIZONTAL_VERTICAL orientation with no rectangles.
      /// </summary>
      public OrthoOrientation[] GetObstacleShapeOrientation()
      {
        return new OrthoOrientation[] { OrthoOrientation.HORIZONTAL_VERTICAL };
      }
      public RectangleF[] GetObstacleShape()
      {
        return null;
      }
      #endregion

      #region Attributes
      PointF m_ActionStartPointDoc;
      PointF m_ActionStartPointView;
      PointF m_OriginalLocation;
      PLCSchemaPrintLayoutData m_SchemaPrintLayoutData;
      #endregion
    }

    /// <summary>
    /// Starts only when an enabled action object lies under the pointer, and re-centers the view
    /// once the action ends.
    /// </summary>
    private class MyGoToolAction : GoToolAction
    {
      IGoActionObject m_CurentActionObject;

      public MyGoToolAction(GoView view)
        : base(view)
      {
      }

      public override bool CanStart()
      {
        m_CurentActionObject = PickActionObject();
        return m_CurentActionObject != null;
      }

      public override void Stop()
      {
        (View as PLCSchemaPrintLayoutView).CenterView();
        base.Stop();
      }


      public override IGoActionObject PickActionObject()
      {
        // Only view objects are searched, so the manipulators in the decoration layer can be hit
        // while the document objects cannot.
        IGoCollection picked = View.PickObjects(false,       // includeAllDocObjects 
                                                                 true        // includeAllViewObjects 
                                                                 ,
                                                                 LastInput.DocPoint,
                                                                 false,       // selectableOnly 
                                                                 null,        // exceptions 
                                                                 int.MaxValue // max 
                                                                 );
        IGoActionObject ao = null;
        // The first picked object that is enabled itself or has an enabled ancestor ends the
        // search. For an ancestor, the nearest enabled one is returned.
        foreach (GoObject o in picked)
        {
          IGoActionObject a = o as IGoActionObject;
          if (a != null && a.ActionEnabled)
          {
            ao = a;
          }
          else
          {
            GoObject b = o.Parent;
            while (b != null)
            {
              IGoActionObject c = b as IGoActionObject;
              if (c != null)
              {
                if (c.ActionEnabled)
                {
                  ao = c;
                  break;
                }
              }
              b = b.Parent;
            }
          }
          if (ao != null)
            break;
        }
        return ao;
      }
    }
    private class MyGoToolManager : GoToolManager
    {
      public MyGoToolManager(GoView view)
        : base(view)
      {
      }
      /// <summary>
      /// Tools are tried from the end of MouseDownTools, so tools added later take precedence. The
      /// first whose CanStart returns true becomes the view's tool.
      /// </summary>
      public override void DoMouseDown()
      {
        for (int i = View.MouseDownTools.Count - 1; i >= 0; i--)
        {
          if (Started = (View.MouseDownTools[i] as IGoTool).CanStart())
          {
            View.Tool = View.MouseDownTools[i] as IGoTool;
            return;
          }
        }
      }
    }
    /// <summary>
    /// Panning that stays tied to the press point: the view scrolls by the document distance
    /// between the pressed and current pointer positions, and it can start only while Enabled is
    /// true.
    /// </summary>
    private class MyGoToolPanning : GoToolPanning
    {
      protected PointF m_Origin;
      protected PointF m_DocOrigin;

      public bool Enabled;


      public MyGoToolPanning(GoView view)
        : base(view)
      {
      }

      public override void Start()
      {
        // The pressed pixel and the view's position at that moment are the fixed reference for
        // every later move.
        m_Origin = LastInput.ViewPoint;
        m_DocOrigin = View.DocPosition;
        base.Start();
      }
      public override void DoMouseMove()
      {
        // Both points are converted at the current scale, so a 100-pixel drag at scale 2 moves the
        // view 50 document units.
        PointF newPoint = VectorMath.Add(m_DocOrigin, VectorMath.Sub(View.ConvertViewToDoc(Point.Round(m_Origin)), View.ConvertViewToDoc(LastInput.ViewPoint)));
        View.DocPosition = newPoint;
      }
      public override bool CanStart()
      {
        // Enabled is the inverse of KeepCentered, so panning is blocked while the view is
        // centered.
        return base.CanStart() && Enabled;
      }
    }
  }
}
