/*
 * Shows time-series data in a Windows Forms control. The control owns a TimeGraphImplementation
 * that renders into its own bitmap, and copies that bitmap to the screen when the control is
 * painted or the implementation reports a redraw. Mouse input is routed by MouseMovingBehavior and
 * by which button is pressed: a left drag draws and applies a zoom rectangle or drags a data
 * point, the middle button pans, the right button zooms out or deletes a point, and a click
 * without movement selects a line or adds a point. OnMouseDown records the press position and sets
 * m_zooming or the moving-point fields, and OnMouseMove and OnMouseUp read that state, so a
 * gesture only works when it begins with a press inside the lines area. During mouse moves the
 * graph bitmap is copied into an off-screen buffer created in OnResize, overlays such as the
 * cursor cross and the info box are drawn on that buffer, and the buffer is then copied to the
 * screen.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using RALROVO.Graphs.Implementation.Base;
using RALROVO.Graphs.Implementation.TimeGraph;

namespace RALROVO.WinControls.TimeGraph
{
    /// <summary>
    /// Most appearance properties forward straight to the implementation object and then redraw it,
    /// so these settings are stored in the graph, not in the control.
    /// </summary>
    public class TimeGraphControl : System.Windows.Forms.Control
    {
        /// <summary>
        /// Created in InitializeComponent and disposed in Dispose when disposing is true.
        /// </summary>
        private System.ComponentModel.Container components = null;

        #region Event delegates

        /// <summary>
        /// Raised once, on left mouse up after a point drag, with the line that owns the point and
        /// the point after grid snapping.
        /// </summary>
        public delegate void PointMovedDelegate(object sender, GraphLine line ,GraphValue moved_point);
        public event PointMovedDelegate OnPointMoved;

        /// <summary>
        /// Raised after a middle-button pan, after ZoomOut, and after every left-button zoom
        /// attempt, including one too short to change the view.
        /// </summary>
        public delegate void GraphScrollDelegate(object sender);
        public event GraphScrollDelegate OnGraphScroll;

        /// <summary>
        /// Raised after SelectLine toggles a line; the argument is the clicked line, whether it has
        /// just been selected or all lines have been unselected.
        /// </summary>
        public delegate void LineSelectedDelegate(object sender, GraphLine line);
        public event LineSelectedDelegate OnLineSelected;

        /// <summary>
        /// Raised by DrawBitmap each time the implementation bitmap is copied to the screen; the
        /// mouse-move path copies m_bitmap itself and does not raise it.
        /// </summary>
        public delegate void DrawDelegate(object sender);
        public event DrawDelegate OnDraw;

        /// <summary>
        /// Relayed from the implementation's own event in the constructor, and also raised directly
        /// after a middle-button pan and after ZoomOut.
        /// </summary>
        public event TimeGraphImplementation.ShownPeriodChanged OnShownPeriodChanged;

        /// <summary>
        /// Raised on left mouse up in MarkedIntervalSelection; begin and end are built from the
        /// tick values of the selection's left and right edges, and y_min is never greater than
        /// y_max.
        /// </summary>
        public delegate void MarkedIntervalsChangedDelegate(object sender, DateTime begin, DateTime end, double y_min, double y_max);
        public event MarkedIntervalsChangedDelegate OnMarkedIntervalCreated;

        #endregion


        #region Graph variables

        /// <summary>
        /// Holds the axes, lines, legend and rendered bitmap; the control only copies that bitmap
        /// to the screen and turns mouse input into calls on it.
        /// </summary>
        private TimeGraphImplementation m_graph_implementation = null;
        /// <summary>
        /// Hidden from designer serialization, so the form designer does not write the
        /// implementation object into generated code.
        /// </summary>
        [System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TimeGraphImplementation GraphImplementation
        {
            get { return m_graph_implementation; }
            set { m_graph_implementation = value; }
        }

        /// <summary>
        /// Off-screen buffer the size of the control, rebuilt in OnResize; mouse moves draw the
        /// graph bitmap plus cursor overlays into it, which keeps overlays out of the graph bitmap
        /// itself.
        /// </summary>
        private Bitmap m_bitmap;
        /// <summary>
        /// Drawing surface over m_bitmap, used by the mouse-move path, MovePoint, DrawZoomRectangle
        /// and ShowPointsToMouseMove; it stays null until OnResize runs with m_do_not_resize false.
        /// </summary>
        private Graphics m_graphics;
        /// <summary>
        /// Position from the previous mouse event inside the lines area; panning and point dragging
        /// take their pixel deltas from it, so it is reset on mouse down and updated at the end of
        /// each move.
        /// </summary>
        private Point m_last_mouse_pos = new Point(0,0);

        // Coordinates of mouse when button was down.
        private int m_mouse_down_y;
        /// <summary>
        /// The press position is compared for exact equality with the release position to tell a
        /// click from a drag, and it forms one corner of the zoom and selection rectangles.
        /// </summary>
        private int m_mouse_down_x;

        /// <summary>
        /// Set on mouse enter and on moves within the lines area; cleared on mouse leave and on
        /// moves outside that area.
        /// </summary>
        private bool m_is_mouse_inside_graph = false;
        /// <summary>
        /// A left drag is applied as a zoom only when it moves more than this many pixels on at
        /// least one axis.
        /// </summary>
        private int m_minimal_mouse_move_2_zoom = 10;
        /// <summary>
        /// Compared with the distance that GetNearestDataPointValue reports, to decide whether a
        /// point is close enough to drag, delete or highlight; it is also the largest highlight
        /// radius.
        /// </summary>
        private int m_minimal_distance_2_add_point = 10;
        /// <summary>
        /// Reading or writing this requires the implementation to exist; a set redraws the graph so
        /// the new color shows at once.
        /// </summary>
        public override Color BackColor
        {
            get { return m_graph_implementation.BackgroundColor; }
            set { m_graph_implementation.BackgroundColor = value; m_graph_implementation.Redraw(); }
        }

        /// <summary>
        /// Stored on the implementation like BackColor, and redrawn on every set.
        /// </summary>
        public Color LegendBackgroundColor
        {
            get { return m_graph_implementation.LegendBackgroundColor; }
            set { m_graph_implementation.LegendBackgroundColor = value; m_graph_implementation.Redraw(); }
        }

        /// <summary>
        /// Maps the control's ForeColor onto the implementation's foreground color, redrawing on
        /// set.
        /// </summary>
        public override Color ForeColor
        {
            get { return m_graph_implementation.ForegroundColor; }
            set { m_graph_implementation.ForegroundColor = value; m_graph_implementation.Redraw(); }
        }

        /// <summary>
        /// The axes are recounted before redrawing, because the day legend changes the space the
        /// axes take.
        /// </summary>
        public bool ShowDaysLegend
        {
            get { return m_graph_implementation.ShowDaysLegend; }
            set
            {
                m_graph_implementation.ShowDaysLegend = value;
                m_graph_implementation.RecountAxes();
                m_graph_implementation.Redraw();
            }
        }

        /// <summary>
        /// Same order as ShowDaysLegend: recount the axes for the changed legend layout, then
        /// redraw.
        /// </summary>
        public bool ShowHoursLegend
        {
            get { return m_graph_implementation.ShowHoursLegend; }
            set
            {
                m_graph_implementation.ShowHoursLegend = value;
                m_graph_implementation.RecountAxes();
                m_graph_implementation.Redraw();
            }
        }

        /// <summary>
        /// Set on left mouse down when a zoom may start, or in the point modes when no point was
        /// grabbed; read by mouse move to draw the rectangle and by mouse up to apply it; cleared
        /// after a zoom attempt, a marked interval or a point grab.
        /// </summary>
        private bool m_zooming = false;

        /// <summary>
        /// Translucent fill (alpha 30) and stronger outline (alpha 150) for the rectangle drawn
        /// during a left drag.
        /// </summary>
        private SolidBrush m_zoom_brush = new SolidBrush(Color.FromArgb(30, Color.Blue));
        private Pen m_zoom_pen = new Pen(Color.FromArgb(150, Color.Blue), 1.6f);

        /// <summary>
        /// Built in the constructor with providers for its background bitmap, its placement bitmap
        /// and value-to-pixel conversion.
        /// </summary>
        private InfoBox m_cursor_info_box;

        /// <summary>
        /// The getter reads only the Y axis font, while the setter writes both axes, so both axes
        /// share whatever font was last set here.
        /// </summary>
        public Font LegendFont
        {
            get { return m_graph_implementation.YAxis.Font; }
            set
            {
                m_graph_implementation.XAxis.Font = value;
                m_graph_implementation.YAxis.Font = value;
                m_graph_implementation.Redraw();
            }
        }

        /// <summary>
        /// The point inside the line's data, changed in place while dragging and snapped to the
        /// grid; the unsnapped copy collects the raw mouse deltas, so moves smaller than one grid
        /// step add up instead of being rounded away on each move.
        /// </summary>
        private GraphValue m_moving_point = null;
        private GraphValue m_moving_point_without_grid = null;
        /// <summary>
        /// Line that owns the dragged point, passed to OnPointMoved; all three moving-point fields
        /// are cleared on every left mouse up in the point modes.
        /// </summary>
        private GraphLine m_moving_point_line = null;

        /// <summary>
        /// Chooses which branch of the mouse-down, mouse-move and mouse-up switches runs.
        /// </summary>
        private MouseBehavior m_mouse_behavior = MouseBehavior.LineSelecting;
        public MouseBehavior MouseMovingBehavior
        {
            get { return m_mouse_behavior; }
            set { m_mouse_behavior = value; }
        }

        /// <summary>
        /// Limits which components of the mouse delta MovePoint applies: Horizontal keeps only X,
        /// Vertical keeps only Y.
        /// </summary>
        private MouseFreedom m_mouse_move_freedom = MouseFreedom.Full;
        public MouseFreedom MouseMoveFreedom
        {
            get { return m_mouse_move_freedom; }
            set { m_mouse_move_freedom = value; }
        }

        /// <summary>
        /// Snap step for a dragged point's X value, in the X axis's tick units.
        /// </summary>
        private double m_move_point_x_grid = TimeAxis.m_ticks_per_second;
        public double PointMoveGrid_XAxis
        {
            get { return m_move_point_x_grid; }
            set { m_move_point_x_grid = value; }
        }
        /// <summary>
        /// Snap step for a dragged point's Y value, in value units.
        /// </summary>
        private double m_move_point_y_grid = 0.1;
        public double PointMoveGrid_YAxis
        {
            get { return m_move_point_y_grid; }
            set { m_move_point_y_grid = value;}
        }

        /// <summary>
        /// Forwarded to the implementation's lines buffer; nothing is redrawn on set.
        /// </summary>
        public bool DefaultShowMeasuredValues
        {
            get { return m_graph_implementation.LinesBuffer.DefaultShowMeasuredValues; }
            set { m_graph_implementation.LinesBuffer.DefaultShowMeasuredValues = value; }
        }

        /// <summary>
        /// Decides which sides of the selection rectangle follow the mouse, which axes ZoomOut
        /// widens, and with NoZoom keeps a left drag from starting a zoom in the Normal,
        /// LineSelecting and MarkedIntervalSelection modes.
        /// </summary>
        private ZoomingType m_zooming_type = ZoomingType.FullZoom;
        public ZoomingType MouseZoomingType
        {
            get { return m_zooming_type; }
            set { m_zooming_type = value; }
        }

        /// <summary>
        /// When false, the cursor cross and the info box are not drawn during mouse moves.
        /// </summary>
        private bool m_show_mouse_info_box = true;
        public bool ShowMouseInfoBox
        {
            get { return m_show_mouse_info_box; }
            set { m_show_mouse_info_box = value; }
        }

        /// <summary>
        /// When true, OnResize does nothing at all: the implementation, the buffer and the Resize
        /// event are all skipped.
        /// </summary>
        private bool m_do_not_resize = false;
        public bool DoNotResize
        {
            get { return m_do_not_resize; }
            set { m_do_not_resize = value; }
        }

        /// <summary>
        /// A left drag starts a zoom only while the shown Y spread is greater than this; for
        /// example, a shown range of 0.008 with the default 0.01 blocks further zooming in.
        /// </summary>
        private double m_maximum_zoom_y = 0.01;
        public double MaximumZoomY
        {
            get { return m_maximum_zoom_y; }
            set { m_maximum_zoom_y = value; }
        }

        /// <summary>
        /// Smallest shown X spread, in ticks, that still allows a zoom to start; the default is one
        /// second, which is 10,000,000 ticks.
        /// </summary>
        private double m_maximum_zoom_x = TimeSpan.FromSeconds(1).Ticks;
        public double MaximumZoomX
        {
            get { return m_maximum_zoom_x; }
            set { m_maximum_zoom_x = value; }
        }

        /// <summary>
        /// Returns Spline when there is no implementation or lines buffer, and a set is ignored in
        /// that case.
        /// </summary>
        public GraphLine.GraphLineDrawingStyle DefaultLineDrawingStyle
        {
            get {
                if (m_graph_implementation != null && m_graph_implementation.LinesBuffer != null) {
                    return m_graph_implementation.LinesBuffer.DefaultLineDrawingStyle;
                }
                return GraphLine.GraphLineDrawingStyle.Spline;
            }
            set
            {
                if (m_graph_implementation != null && m_graph_implementation.LinesBuffer != null)
                {
                    m_graph_implementation.LinesBuffer.DefaultLineDrawingStyle = value;
                }
            }
        }


        #endregion

        /// <summary>
        /// Creates the implementation, connects its events, and builds the info box from providers
        /// that read the implementation's background bitmap and convert values to pixels.
        /// </summary>
        public TimeGraphControl()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            // CREATION
            m_graph_implementation = new TimeGraphImplementation();
            // Every redraw reported by the implementation reaches the screen through DrawBitmap.
            m_graph_implementation.OnBitmapRedrawn += new TimeGraphImplementation.BitmapRedrawn(m_graph_implementation_OnBitmapRedrawn);
            m_graph_implementation.OnShownPeriodChanged += new TimeGraphImplementation.ShownPeriodChanged(m_graph_implementation_OnShownPeriodChanged);


            // The placement provider GetBitmapForInfoBoxPlacement calls the same
            // DrawBackgroundForInfoBox as the first provider.
            m_cursor_info_box = new InfoBox(new InfoBox.BitmapProviderDelegate(m_graph_implementation.DrawBackgroundForInfoBox), new InfoBox.Bitmap4PlacementProviderDelegate(this.GetBitmapForInfoBoxPlacement), new Value2PixelsDelegate(this.GetPixelPosFromValues));
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Managed parts are released only on an explicit dispose; base.Dispose then runs in
            // both cases.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion


        #region Paint


        /// <summary>
        /// Provide drawing
        /// </summary>
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs pe)
        {
            // The whole implementation bitmap is copied, whatever the clip rectangle, before
            // base.OnPaint raises the Paint event.
            DrawBitmap();

            base.OnPaint(pe);
        }

        /// <summary>
        /// Forwards the implementation's shown-period notification to this control's subscribers.
        /// </summary>
        private void m_graph_implementation_OnShownPeriodChanged()
        {
            if (OnShownPeriodChanged != null) OnShownPeriodChanged();
        }

        private void m_graph_implementation_OnBitmapRedrawn(object sender)
        {
            DrawBitmap();
        }

        /// <summary>
        /// Re-renders the graph into the implementation bitmap and then copies it to the screen.
        /// </summary>
        public void Redraw()
        {
            m_graph_implementation.Draw();
            DrawBitmap();
        }

        public void DrawBitmap()
        {
            // A short-lived Graphics is created for each call and disposed by the using block; the
            // bitmap is drawn at the origin without scaling.
            using (Graphics gr = this.CreateGraphics())
                gr.DrawImageUnscaled(m_graph_implementation.Bitmap, 0, 0);

            // Listeners run after the copy, so they can draw on top of the shown graph.
            if (OnDraw != null) OnDraw(this);
        }

        /// <summary>
        /// Supplies the info box with the same background bitmap the implementation draws for it.
        /// </summary>
        public Bitmap GetBitmapForInfoBoxPlacement()
        {
            return m_graph_implementation.DrawBackgroundForInfoBox();
        }

        public Point GetPixelPosFromValues(decimal x, decimal y)
        {
            // X is cut to a whole number of ticks before conversion, so 12.7 is treated as 12;
            // both pixel results are then truncated to int.
            return new Point((int)m_graph_implementation.XAxis.Value2PixelPosition((double)(long)x), (int)m_graph_implementation.YAxis.Value2PixelPosition((double)y));
        }
        #endregion


        #region Control events

        /// <summary>
        /// Keeps the implementation and the off-screen buffer the same size as the control.
        /// </summary>
        protected override void OnResize(System.EventArgs e)
        {
            // If we want our graph to resize it means that it has anchors settings and does not know about resizing
            if (!m_do_not_resize)
            {
                // Width and height are raised to at least 10 pixels, so a width of 4 becomes 10.
                this.Width = Math.Max(this.Width, 10);
                this.Height = Math.Max(this.Height, 10);

                // The implementation is resized first so its axes and bitmap match the new size
                // before anything is drawn.
                m_graph_implementation.Resize(this.Width, this.Height);

                // The old Graphics is disposed before the bitmap it draws on.
                if (m_graphics != null)
                {
                    m_graphics.Dispose();
                }
                if (m_bitmap != null)
                {
                    m_bitmap.Dispose();
                }

                // The new buffer has the control's size, matching the implementation bitmap that
                // mouse moves copy into it.
                m_bitmap = new Bitmap(this.Width, this.Height);
                m_graphics = Graphics.FromImage(m_bitmap);

                // Renders at the new size and shows it at once.
                Redraw();

                // The Resize event reaches subscribers only when resizing is allowed.
                base.OnResize(e);
            }
        }



        /// <summary>
        /// Provide zooming, moving etc.
        /// </summary>
        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            // Presses outside the lines area are ignored, so the press position and gesture state
            // from the last press inside stay in place.
            if (!m_graph_implementation.LinesArea.Contains(e.X, e.Y))
                return;

            // Remember the pos of a mouse
            m_mouse_down_y = e.Y;
            // The last mouse position is reset to the press point, so the first drag delta is
            // measured from here.
            m_mouse_down_x = e.X;

            m_last_mouse_pos.X = e.X;
            m_last_mouse_pos.Y = e.Y;

            // Each behavior reacts to its own buttons; buttons not listed for a behavior do
            // nothing on press.
            switch (m_mouse_behavior)
            {
                // In the point modes a left press either grabs a nearby point or starts a zoom
                // rectangle, and InicializeMovingPoint makes that choice.
                case MouseBehavior.PointsAddingMovingAndDeleting:
                case MouseBehavior.PointsMoving:


                    // If clicked on point, start moving it
                    switch (e.Button)
                    {
                        case MouseButtons.Left:
                            {
                                // Try to start point moving
                                InicializeMovingPoint(e);
                            }
                            break;
                    }
                break;

                case MouseBehavior.LineSelecting:
                case MouseBehavior.MarkedIntervalSelection:
                case MouseBehavior.Normal:
                    switch (e.Button)
                    {
                        // Zoom starts only when both shown spreads exceed their limits and zooming
                        // is enabled; for example, a shown X spread of half a second (5,000,000
                        // ticks) is below the default limit, so the drag draws nothing.
                        case MouseButtons.Left:
                            {
                                // Try to start zooming

                                if (m_graph_implementation.XAxis.ShownDataSpread > m_maximum_zoom_x && m_graph_implementation.YAxis.ShownDataSpread > m_maximum_zoom_y && m_zooming_type != ZoomingType.NoZoom)
                                    m_zooming = true;
                                else
                                    m_zooming = false;
                            }
                            break;

                        // Only the cursor changes here; the panning itself happens in OnMouseMove.
                        case MouseButtons.Middle:
                            {
                                // Set the cursor to the 'moving' look (if moved)
                                Cursor = Cursors.NoMove2D;

                            }
                            break;

                    }
                break;
            }
        }




        /// <summary>
        /// Handle moving zooming rectangle, showing mouse cursor and so on
        /// </summary>
        protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
        {

            // All drawing on move happens only inside the lines area.
            if (m_graph_implementation.LinesArea.Contains(e.X, e.Y))
            {
                m_is_mouse_inside_graph = true;
                // Each move starts from a fresh copy of the graph bitmap, which erases the
                // rectangle, cross and highlights drawn on the previous move.
                m_graphics.DrawImageUnscaled(m_graph_implementation.Bitmap, 0, 0);

                switch (m_mouse_behavior)
                {
                    case MouseBehavior.Normal:
                    case MouseBehavior.LineSelecting:
                    case MouseBehavior.MarkedIntervalSelection:
                        // In these modes a left drag draws the rectangle only if OnMouseDown
                        // started a zoom.
                        switch (e.Button)
                        {
                            case MouseButtons.Left:
                                if (m_zooming == true)
                                {
                                    // Draw transparent rectangle
                                    DrawZoomRectangle(new Point(e.X, e.Y));
                                }
                                break;

                            // Middle drag pans by the pixel delta since the last move.
                            case MouseButtons.Middle:
                                {
                                    // Move graph and draw it

                                    MiddleButtonMouseMove(e);

                                }
                                break;
                        }
                    break;

                    case MouseBehavior.PointsMoving:
                    case MouseBehavior.PointsAddingMovingAndDeleting:
                    switch (e.Button)
                    {
                        // Left drag draws the zoom rectangle when the press missed every point,
                        // and otherwise drags the grabbed point.
                        case MouseButtons.Left:
                            if (m_zooming == true)
                            {
                                // Draw transparent rectangle
                                DrawZoomRectangle(new Point(e.X, e.Y));
                            }
                            else
                            {
                                // MovePoint
                                MovePoint(e);
                            }
                            break;

                        case MouseButtons.Middle:
                            {
                                // Move graph and draw it

                                MiddleButtonMouseMove(e);
                            }
                            break;

                        // With no button held, the nearest point is highlighted to show what a
                        // click would act on.
                        case MouseButtons.None:
                            {
                                ShowPointsToMouseMove(e);
                            }
                            break;
                    }
                    break;
                }

                // Draw cursor

                if (m_is_mouse_inside_graph == true && e.Button != MouseButtons.Middle && m_show_mouse_info_box)
                {
                    // The cross and info box are skipped while the cursor is over the legend and
                    // during a middle-button pan.
                    if (!m_graph_implementation.Legend.GetLegendArea(m_graphics, m_graph_implementation.LinesArea).Contains(new Point(e.X, e.Y)))
                    {
                        ShowMouseMoveCross(m_graphics, e.X, e.Y);
                        ShowMouseMoveInfoBox(m_graphics, e.X, e.Y);
                    }
                }

                // The finished buffer is copied to the screen; OnDraw is not raised on this path.
                using (Graphics gr = this.CreateGraphics())
                    gr.DrawImageUnscaled(m_bitmap, 0, 0);

                // Updated only after the handlers above have used the old position for their
                // deltas.
                m_last_mouse_pos.X = e.X;
                m_last_mouse_pos.Y = e.Y;
            }
            else
            {
                // Outside the lines area the flag is cleared and the implementation is asked to
                // redraw.
                m_is_mouse_inside_graph = false;
                m_graph_implementation.Redraw();
            }
        }

        /// <summary>
        /// The cursor is reset for every button, which ends the pan cursor set on middle press.
        /// </summary>
        protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
        {
            // Set the cursor back to normal
            Cursor = Cursors.Default;

            switch (m_mouse_behavior)
            {
                case MouseBehavior.Normal:
                case MouseBehavior.LineSelecting:
                    // Select OR deselect current line

                    // Zoom back or zoom
                    switch (e.Button)
                    {
                        case MouseButtons.Right:
                            {
                                // Zoom out
                                ZoomOut(0.3);
                            }
                            break;

                        case MouseButtons.Left:
                            {
                                // A release at exactly the press pixel counts as a click and
                                // selects a line, but only in LineSelecting; in Normal any left
                                // release goes on to the zoom check.
                                if (m_mouse_behavior == MouseBehavior.LineSelecting && e.X == m_mouse_down_x && e.Y == m_mouse_down_y)
                                {
                                    SelectLine(e);
                                }
                                else
                                if (m_zooming == true)
                                {
                                    // Zooming
                                    ZoomSelection(e);
                                }
                            }
                            break;
                    }
                    break;

                case MouseBehavior.MarkedIntervalSelection:
                    // Create new MarkedInterval

                    switch (e.Button)
                    {
                        // A left release in this mode always reports an interval from the
                        // selection rectangle, with no minimum size and regardless of m_zooming.
                        case MouseButtons.Left:
                            {
                                // Marked Interval Selection end
                                CreateNewMarkedIntervalFromZoomSelection(e);
                            }
                            break;

                        case MouseButtons.Right:
                            {
                                ZoomOut(0.3);
                            }
                            break;
                    }
                    break;


                case MouseBehavior.PointsMoving:
                case MouseBehavior.PointsAddingMovingAndDeleting:
                    // Moving, zooming back, zooming
                    switch (e.Button)
                    {
                        case MouseButtons.Left:
                            {
                                // In adding mode a click without movement adds a point; otherwise
                                // the release ends a zoom or reports the dragged point.
                                if (m_mouse_behavior == MouseBehavior.PointsAddingMovingAndDeleting && e.X == m_mouse_down_x && e.Y == m_mouse_down_y)
                                {
                                    // Mouse just clicked in this place - create new point
                                    CrateNewPoint(e);
                                }
                                else if (m_zooming == true)
                                {
                                    // Zooming
                                    ZoomSelection(e);
                                }
                                else if (m_moving_point_line != null)
                                {
                                    // The point is reported once on release, not on each drag
                                    // step.
                                    if (OnPointMoved != null && m_moving_point != null) OnPointMoved(this,m_moving_point_line,m_moving_point);
                                }
                                

                                // Clearing these ends the drag, so later moves do not move the
                                // point.
                                m_moving_point = null;
                                m_moving_point_without_grid = null;
                                m_moving_point_line = null;
                            }
                            break;

                        case MouseButtons.Right:
                            {
                                // In PointsMoving a right click zooms out; in adding mode it
                                // deletes a nearby point, and zooms out only when none is near.
                                if (m_mouse_behavior == MouseBehavior.PointsMoving)
                                {
                                    // Zoom out
                                    ZoomOut(0.3);
                                }
                                else
                                {
                                    if (!DeletePoint(e))
                                    {
                                        //There is no point to delete - zoom out
                                        ZoomOut(0.3);
                                    }
                                }
                            }
                            break;
                    }
                    break;
            }
            
        }

        /// <summary>
        /// Marks the mouse as inside after the base class raises MouseEnter.
        /// </summary>
        protected override void OnMouseEnter(System.EventArgs e)
        {
            base.OnMouseEnter(e);
            m_is_mouse_inside_graph = true;
        }

        protected override void OnMouseLeave(System.EventArgs e)
        {
            // Redrawing on leave asks the implementation for a clean graph once the cursor is
            // gone.
            base.OnMouseLeave(e);
            m_is_mouse_inside_graph = false;
            m_graph_implementation.Redraw();
        }

        #endregion


        #region Moving, zooming etc

        /// <summary>
        /// Handle middle button scrolling
        /// </summary>
        private void MiddleButtonMouseMove(MouseEventArgs e)
        {
            // The deltas are taken in opposite order on the two axes: dragging 5 pixels right and
            // 3 down passes -5 for X and 3 for Y, and ShiftByPixels interprets those signs.
            m_graph_implementation.XAxis.ShiftByPixels(m_last_mouse_pos.X - e.X, false);
            m_graph_implementation.YAxis.ShiftByPixels(e.Y - m_last_mouse_pos.Y, false);

            // Axes are recounted before drawing so the shifted ranges are used.
            m_graph_implementation.RecountAxes();

            // Only the implementation bitmap is rendered here; OnMouseMove then copies it into the
            // buffer and shows it.
            m_graph_implementation.Draw();

            // Both notifications follow the redraw, so listeners see the new view.
            if (OnShownPeriodChanged != null) OnShownPeriodChanged();
            if (OnGraphScroll != null) OnGraphScroll(this);
        }

        /// <summary>
        /// A click on the legend picks that legend entry's line; anywhere else the line of the
        /// nearest data point is used, and nothing happens when no point is found.
        /// </summary>
        private void SelectLine(MouseEventArgs e)
        {
            GraphLine line = null;
            if (m_graph_implementation.Legend.GetLegendArea(m_graphics, m_graph_implementation.LinesArea).Contains(new Point(e.X, e.Y)))
            {
                line = m_graph_implementation.Legend.GetLineAtPos(m_graphics, m_graph_implementation.LinesArea, new Point(e.X, e.Y));
            }
            else
            {
                // Search for lines
                GraphValue gv = m_graph_implementation.GetNearestDataPointValue(e.X, e.Y, out line);

                // If the point is far away from the line, do not select it
                if (gv == null) return;
            }

            // Select and unselect lines
            if (line != null)
            {
                // Toggle: an unselected line becomes the only selected line, and clicking a
                // selected line unselects every line.
                if (!line.Selected)
                {
                    m_graph_implementation.SelectOneLine(line);
                }
                else
                {
                    m_graph_implementation.UnSelectAllLines();
                }

                // The graph is rendered after the selection change and before listeners are told.
                m_graph_implementation.Draw();

                if (OnLineSelected != null)
                {
                    // The clicked line is passed in both the select and unselect cases.
                    OnLineSelected(this,line);
                }
            }
        }

        /// <summary>
        /// Move point accroding to mouse. Check point moving freedom
        /// </summary>
        private void MovePoint(MouseEventArgs e)
        {
            // First check - if no point to move - do not move (it can happen)
            if (m_moving_point != null)
            {
                // Pixel deltas stay zero for the axis that MouseMoveFreedom locks.
                float x_dif = 0, y_dif = 0;

                switch (m_mouse_move_freedom)
                {
                    case MouseFreedom.Full:
                        x_dif = e.X - m_last_mouse_pos.X;
                        y_dif = e.Y - m_last_mouse_pos.Y;
                        break;

                    case MouseFreedom.Horizontal:
                        x_dif = e.X - m_last_mouse_pos.X;
                        break;

                    case MouseFreedom.Vertical:
                        y_dif = e.Y - m_last_mouse_pos.Y;
                        break;
                }

                // Pixel deltas become value deltas through each axis's orientation-aware
                // conversion and are added to the unsnapped copy.
                m_moving_point_without_grid.X += m_graph_implementation.XAxis.Pixels2ValueAccording2Orientation(x_dif);
                m_moving_point_without_grid.Y += m_graph_implementation.YAxis.Pixels2ValueAccording2Orientation(y_dif);

                // The real point is set from the accumulated unsnapped value rounded to the grid,
                // not from its own previous value.
                m_moving_point.X = BaseFunctions.AdvancedRound(m_move_point_x_grid, m_moving_point_without_grid.X);
                m_moving_point.Y = BaseFunctions.AdvancedRound(m_move_point_y_grid, m_moving_point_without_grid.Y);

                // The graph is re-rendered with the moved point and copied into the buffer, on
                // which OnMouseMove then draws its overlays.
                m_graph_implementation.Draw();

                m_graphics.DrawImageUnscaled(m_graph_implementation.Bitmap, 0, 0);
            }
        }

        private void CreateNewMarkedIntervalFromZoomSelection(MouseEventArgs e)
        {
            // With FullZoom or ValueZoom the top and bottom come from the press and release rows;
            // with TimeZoom they span the whole lines area.
            Rectangle new_rect = GetSelectionRectangleAccordingToZoomingType(new Point(e.X, e.Y));

            // We have to invert it, becouse Value axis is turned around
            double y_min = m_graph_implementation.YAxis.PixelPosition2Value(new_rect.Top);
            // Top and Bottom may map to the larger and smaller value, so Math.Min and Math.Max
            // below put them in order.
            double y_max = m_graph_implementation.YAxis.PixelPosition2Value(new_rect.Bottom);

            // Edge values are cut to whole ticks before becoming DateTime values.
            if (OnMarkedIntervalCreated != null) OnMarkedIntervalCreated(this, new DateTime(((long)m_graph_implementation.XAxis.PixelPosition2Value(new_rect.Left)))
                , new DateTime(((long)m_graph_implementation.XAxis.PixelPosition2Value(new_rect.Right))), Math.Min(y_min, y_max), Math.Max(y_min, y_max));

            // Clears the zoom flag so the finished gesture leaves no drag state behind.
            m_zooming = false;
        }

        /// <summary>
        /// Show zooming rectangle
        /// </summary>
        /// <param name="new_pos"></param>
        private void DrawZoomRectangle(Point new_pos)
        {


            // For each zoomed axis the rectangle spans from the press point to the current point;
            // for MarkedIntervalSelection the Y span keeps what
            // GetSelectionRectangleAccordingToZoomingType returned.
            Rectangle new_rect = GetSelectionRectangleAccordingToZoomingType(new_pos);

            // If user wanted to zoom only for either value or time axis, then check for DISABLED ZOOMING sign and swap rectangle for IDLE value
            // This constant must be the OPOSITE of the one , which is in ZOOM SELECTION function
            if (m_zooming_type == ZoomingType.FullZoom || m_zooming_type == ZoomingType.TimeZoom)
            {
                new_rect.X = Math.Min(m_mouse_down_x, new_pos.X);
                new_rect.Width = Math.Abs(m_mouse_down_x - new_pos.X);
            }

            if (m_zooming_type == ZoomingType.FullZoom || m_zooming_type == ZoomingType.ValueZoom)
            {
                if (m_mouse_behavior != MouseBehavior.MarkedIntervalSelection)
                {
                    new_rect.Y = Math.Min(m_mouse_down_y, new_pos.Y);
                    new_rect.Height = Math.Abs(m_mouse_down_y - new_pos.Y);
                }
            }

            // Drawn into the buffer only; OnMouseMove copies it to the screen afterwards.
            m_graphics.FillRectangle(m_zoom_brush, new_rect);
            m_graphics.DrawRectangle(m_zoom_pen, new_rect);
        }

        private Rectangle GetSelectionRectangleAccordingToZoomingType(Point new_pos)
        {
            // Starts as the whole lines area, one pixel wider and taller than the axis spreads, so
            // an axis that is not zoomed keeps its full extent.
            Rectangle new_rect = new Rectangle((int)m_graph_implementation.XAxis.PixelMin, (int)m_graph_implementation.YAxis.PixelMin, (int)m_graph_implementation.XAxis.PixelSpread + 1, (int)m_graph_implementation.YAxis.PixelSpread + 1);

            // If user wanted to zoom only for either value or time axis, then check for DISABLED ZOOMING sign and swap rectangle for IDLE value
            // This constant must be the OPOSITE of the one , which is in ZOOM SELECTION function

            if (m_zooming_type == ZoomingType.FullZoom || m_zooming_type == ZoomingType.TimeZoom)
            {
                // For example, with TimeZoom a press at x=100 and release at x=60 gives X=60 and
                // width 40, while Y stays full height.
                new_rect.X = Math.Min(m_mouse_down_x, new_pos.X);
                new_rect.Width = Math.Abs(m_mouse_down_x - new_pos.X);
            }

            if (m_zooming_type == ZoomingType.FullZoom || m_zooming_type == ZoomingType.ValueZoom)
            {
                // With NoZoom neither block runs and the whole lines area is returned.
                new_rect.Y = Math.Min(m_mouse_down_y, new_pos.Y);
                new_rect.Height = Math.Abs(m_mouse_down_y - new_pos.Y);
            }

            return new_rect;
        }

        /// <summary>
        /// Finalize zooming
        /// </summary>
        /// <param name="e"></param>
        private void ZoomSelection(MouseEventArgs e)
        {
            // The drag must move more than the minimum on either axis; 8 pixels across and 12 down
            // passes because 12 is over 10.
            if (Math.Abs(e.Y - m_mouse_down_y) > m_minimal_mouse_move_2_zoom || Math.Abs(e.X - m_mouse_down_x) > m_minimal_mouse_move_2_zoom)
            {
                // The selected pixel rectangle becomes the new visible value range.
                m_graph_implementation.SetVisibleArea(GetSelectionRectangleAccordingToZoomingType(new Point(e.X, e.Y)));
                m_graph_implementation.Redraw();
            }

            // Raised even when the drag was too short to change the view.
            if (OnGraphScroll != null) OnGraphScroll(this);

            m_zooming = false;
        }

        #endregion

        #region MarkedInterval toolings etc



        /// <summary>
        /// Find the nearest value from value list
        /// Draw it highlited
        /// </summary>
        /// <param name="e"></param>
        private void ShowPointsToMouseMove(MouseEventArgs e)
        {
            // Highlights the nearest data point, sized by how close the cursor is.
            if (e == null) return;

            // Find the nearest value

            GraphValue gv = null;
            float distance_sqr;

            // This overload reports the distance but not the line.
            gv = m_graph_implementation.GetNearestDataPointValue(e.X, e.Y, out distance_sqr);

            // Outside the threshold the radius is 10*20/distance clamped to the range 4 to 10: a
            // distance of 40 gives 5, 15 gives 10, and 100 gives 4.
            if (gv != null)
            {
                // If point is nearer that minimal value to add or delete new - draw it with appropriate highlight
                if (distance_sqr < m_minimal_distance_2_add_point)
                {
                    // Within the threshold the point is drawn at full radius with an outline,
                    // marking it as ready to drag or delete.
                    DrawPoint(m_graphics, gv, m_minimal_distance_2_add_point, DrawPointStyle.ReadyToSelect);
                }
                else
                {
                    // Draw point normaly

                    // Point size defines amplitude of it - the faster gets distance - the slower decreases point size
                    DrawPoint(m_graphics, gv, Math.Max(4, Math.Min(m_minimal_distance_2_add_point, m_minimal_distance_2_add_point * 20 / distance_sqr)), DrawPointStyle.Normal);
                }
                
            }
        }

        /// <summary>
        /// Create new or select value
        /// </summary>
        /// <param name="e"></param>
        private void CrateNewPoint(MouseEventArgs e)
        {
            // Find the nearest value
            GraphValue gv = null;
            // The new point goes to the nearest line whatever its distance, and a line is created
            // only when no nearest point is found.
            GraphLine gl = null;
            float distance_sqr;

            // Find the nearest value

            gv = m_graph_implementation.GetNearestDataPointValue(e.X, e.Y, out gl, out distance_sqr);

            // The click's pixel position is converted to axis values for the new point.
            GraphValue new_value = new GraphValue(m_graph_implementation.XAxis.PixelPosition2Value(e.X), m_graph_implementation.YAxis.PixelPosition2Value(e.Y));

            // A new line built on the graph's own axes holds the single new point.
            if (gl == null || gv == null)
            {
                
                // Create new line
                GraphLine new_line = new GraphLine(m_graph_implementation.XAxis, m_graph_implementation.YAxis);
                new_line.DataBuffer.AddValue(new_value);
                m_graph_implementation.LinesBuffer.AddLine(new_line);
            }
            else
            {
                 // Appended to the nearest line's data buffer.
                 gl.DataBuffer.AddValue(new_value);
            }

            // Redrawn so the new point shows at once.
            m_graph_implementation.Redraw();
        }

        /// <summary>
        /// Inicializes MovingPoint object according to mouse first down position
        /// </summary>
        private void InicializeMovingPoint(MouseEventArgs e)
        {
            // Find the nearest value
            GraphValue gv = null;
            // Decides, on left press in the point modes, whether this gesture drags a point or
            // draws a zoom rectangle.
            GraphLine gl = null;
            float distance_sqr;

            // Find the nearest value

            gv = m_graph_implementation.GetNearestDataPointValue(e.X, e.Y, out gl, out distance_sqr);

            // If minimal distance - start point moving
            if (distance_sqr < m_minimal_distance_2_add_point && gl != null && gv != null)
            {
                // The grabbed point is the line's own object, so later changes move it in the
                // data; the copy holds the unsnapped position.
                m_moving_point = gv;
                m_moving_point_without_grid = new GraphValue(m_moving_point.X, m_moving_point.Y);
                m_moving_point_line = gl;
                m_zooming = false;
            }
            else
            {
                // Missing every point starts a zoom here without the spread limits or zooming-type
                // check used in the other modes.
                m_zooming = true;

                m_moving_point = null;
                m_moving_point_without_grid = null;
            }

        }

        /// <summary>
        /// If the defined point is nearest than minimal_distance_to_add_point - delete it 
        /// </summary>
        /// <returns>True - if deleted, False if point is too far away</returns>
        private bool DeletePoint(MouseEventArgs e)
        {
            // Find the nearest value
            GraphValue gv = null;
            // Removes the nearest point only when it lies within the distance threshold.
            GraphLine gl = null;
            float distance_sqr;

            // Find the nearest value

            gv = m_graph_implementation.GetNearestDataPointValue(e.X, e.Y, out gl, out distance_sqr);

            if (gl != null && gv != null)
            {
                if (distance_sqr < m_minimal_distance_2_add_point)
                {
                    // The point is removed from its own line's data buffer.
                    gl.DataBuffer.Remove(gv);

                    m_graph_implementation.Redraw();

                    return true;
                }
            }

            // A false result makes OnMouseUp zoom out instead.
            return false;
        }

        /// <summary>
        /// Draw a highlited point
        /// </summary>
        /// <param name="r">Circle Radius</param>
        private void DrawPoint(Graphics g, GraphValue gv, float r, DrawPointStyle ds)
        {
            // Both styles use the same translucent fill; ReadyToSelect adds an outline whose width
            // is a third of the radius, so r=10 gives about 3.3.
            if (gv != null)
            {
                using (SolidBrush br = new SolidBrush(Color.FromArgb(50, Color.Blue)))
                {
                    // Normal state
                    if (ds == DrawPointStyle.Normal)
                    {
                        g.FillEllipse(br, m_graph_implementation.XAxis.Value2PixelPosition(gv.X) - r, m_graph_implementation.YAxis.Value2PixelPosition(gv.Y) - r, r * 2, r * 2);
                    }

                    // Selected
                    if (ds == DrawPointStyle.ReadyToSelect)
                    {
                        g.FillEllipse(br, m_graph_implementation.XAxis.Value2PixelPosition(gv.X) - r, m_graph_implementation.YAxis.Value2PixelPosition(gv.Y) - r, r * 2, r * 2);

                        // The outline uses a stronger alpha (150) than the fill (50).
                        Pen p = new Pen(Color.FromArgb(150, Color.Blue));
                        p.Width = r / 3;


                        g.DrawEllipse(p, m_graph_implementation.XAxis.Value2PixelPosition(gv.X) - r, m_graph_implementation.YAxis.Value2PixelPosition(gv.Y) - r, r * 2, r * 2);
                    }
                }
            }
        }

        /// <summary>
        /// DrawPoint has a branch for Normal and ReadyToSelect only; Selected draws nothing.
        /// </summary>
        public enum DrawPointStyle
        {
            Normal, ReadyToSelect, Selected
        }

        #endregion


        #region Уменьшение-увеличение масштаба программным способом

        /// <summary>
        /// Widens each enabled axis by factor times its shown spread on both sides, so with 0.3 a
        /// one-hour span gains 18 minutes each side and becomes 1.6 hours.
        /// </summary>
        public void ZoomOut(double factor)
        {
            double value_shift = 0;
            if (m_zooming_type == ZoomingType.FullZoom || m_zooming_type == ZoomingType.ValueZoom)
            {
                value_shift = m_graph_implementation.YAxis.ShownDataSpread * factor;
            }

            long time_shift = 0;
            if (m_zooming_type == ZoomingType.FullZoom || m_zooming_type == ZoomingType.TimeZoom)
            {
                // The time shift is cut to whole ticks.
                time_shift = (long)(m_graph_implementation.XAxis.ShownDataSpread * factor);
            }

            // An axis excluded by the zooming type gets a shift of zero and keeps its range; with
            // NoZoom nothing changes but the redraw and events still run.
            m_graph_implementation.XAxis.ShownDataMin = m_graph_implementation.XAxis.ShownDataMin - time_shift;
            m_graph_implementation.XAxis.ShownDataMax = m_graph_implementation.XAxis.ShownDataMax + time_shift;
            m_graph_implementation.YAxis.ShownDataMin = m_graph_implementation.YAxis.ShownDataMin - value_shift;
            m_graph_implementation.YAxis.ShownDataMax = m_graph_implementation.YAxis.ShownDataMax + value_shift;

            // Axes are recounted from the new ranges before the redraw.
            m_graph_implementation.RecountAxes();
            m_graph_implementation.Redraw();

            if (OnShownPeriodChanged != null) OnShownPeriodChanged();
            if (OnGraphScroll != null) OnGraphScroll(this);
        }

        /// <summary>
        /// Draws both the cross and the info box.
        /// </summary>
        public void DrawMouseCrossAndInfoBox()
        {
            DrawMouseCrossAndInfoBox(true, true);
        }

        /// <summary>
        /// Draws at the last recorded mouse position onto the implementation bitmap rather than the
        /// control's buffer.
        /// </summary>
        public void DrawMouseCrossAndInfoBox(bool draw_cross,bool draw_info_box)
        {
            Graphics graphics = Graphics.FromImage(m_graph_implementation.Bitmap);
            if (draw_cross)
            {
                ShowMouseMoveCross(graphics, m_last_mouse_pos.X, m_last_mouse_pos.Y);
            }
            if (draw_info_box)
            {
                ShowMouseMoveInfoBox(graphics, m_last_mouse_pos.X, m_last_mouse_pos.Y);
            }
        }

        /// <summary>
        /// Four segments run from the axis edges toward the cursor, leaving 10 pixels empty on each
        /// side of it.
        /// </summary>
        private void ShowMouseMoveCross(Graphics graphics, float x, float y)
        {
            Pen cursor_pen = new Pen(Color.FromArgb(80, Color.Black));

            float empty_center = 10;

            graphics.DrawLine(cursor_pen, m_graph_implementation.XAxis.PixelMin, y, x - empty_center, y);
            graphics.DrawLine(cursor_pen, m_graph_implementation.XAxis.PixelMax, y, x + empty_center, y);

            graphics.DrawLine(cursor_pen, x, m_graph_implementation.YAxis.PixelMin, x, y - empty_center);
            graphics.DrawLine(cursor_pen, x, m_graph_implementation.YAxis.PixelMax, x, y + empty_center);


            // The implementation adds its own text at the cross ends, drawing on the control's
            // buffer.
            m_graph_implementation.DrawInfoAtTheEndOfMouseCross(m_graphics, x, y);


        }

        private void ShowMouseMoveInfoBox(Graphics graphics, float x, float y)
        {
            // Returns early when there are no lines or the first line has no values; only the
            // first line is checked.
            if (m_graph_implementation.LinesBuffer.LinesCount == 0 || m_graph_implementation.LinesBuffer[0].ValuesCount == 0) return;

            GraphLine gl = null;

            GraphValue gv;

            // The nearest point is used with no distance limit, so the box follows the closest
            // point anywhere.
            gv = m_graph_implementation.GetNearestDataPointValue(x, y, out gl);

            if (gv == null || gl == null) return;

            // The line of that point is highlighted on the buffer.
            gl.DrawLineHighlited(m_graphics, GraphLine.HighlitStyle.NearestToMouse);

            // The text is the implementation's description of the point followed by the texts of
            // marked intervals at the point's X in ticks.
            m_cursor_info_box.Text = m_graph_implementation.GetInfoBoxString(gv.X, gv.Y, gl) + gl.GetAllMarkedIntervalsTexts((long)gv.X);

            m_cursor_info_box.ValueAngle = gv.Angle;

            // The position is updated only when both coordinates are smaller in magnitude than
            // double.MaxValue; otherwise the box keeps its previous ValueX and ValueY.
            if (Math.Abs(gv.X) < double.MaxValue && Math.Abs(gv.Y) < double.MaxValue)
            {
                // The line's TimeShift ticks are added to X and Y goes through the line's
                // Transform before being stored.
                m_cursor_info_box.ValueX = (decimal)((double)gv.X + gl.TimeShift.Ticks);
                m_cursor_info_box.ValueY = (decimal)(gl.Transform.TransformPoint(gv.Y));
            }
            m_cursor_info_box.DrawInfoBox(graphics);
        }




        #endregion

        /// <summary>
        /// Chooses the branch the mouse handlers run; InsideGraph has the same value as Normal, so
        /// the two cannot be told apart at run time.
        /// </summary>
        public enum MouseBehavior
        {
            Normal,
            LineSelecting,
            MarkedIntervalSelection,
            PointsMoving,
            PointsAddingMovingAndDeleting,
            // the IDE's history graph (205): the mouse moves the view inside the graph
            InsideGraph = Normal
        }

        /// <summary>
        /// Both has the same value as Full, so MovePoint treats them the same.
        /// </summary>
        public enum MouseFreedom
        {
            Full,
            Horizontal,
            Vertical,
            // the IDE's (205) name
            Both = Full
        }

        /// <summary>
        /// SelectedXPixels has the same value as TimeZoom; NoZoom blocks zoom start in the
        /// non-point modes and makes ZoomOut shift neither axis.
        /// </summary>
        public enum ZoomingType
        {
            FullZoom,
            TimeZoom,
            ValueZoom,
            NoZoom,
            // the IDE's (205) name: zoom to the time span selected with the mouse
            SelectedXPixels = TimeZoom
        }
    }
}
