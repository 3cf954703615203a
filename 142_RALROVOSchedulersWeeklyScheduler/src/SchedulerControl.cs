using System;
using System.ComponentModel;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;

namespace RALROVO.Schedulers.WeeklyScheduler
{
	/// <summary>
    /// Implments delegate building a wider control hoding the SchedulerControl.
	/// </summary>
    public class SchedulerControl : System.Windows.Forms.Control
    {
        #region CLLEC - class local types

        /// <summary>
        /// Defines a delegate to notify holding widget about events selected in the scheduler control.
        /// </summary>
        public delegate void EventsSelectedHandle(object sender, ArrayList selected_events);

        /// <summary>
        /// Defines a delegate to notify holding widget about all events deselected in the scheduler control.
        /// </summary>
        public delegate void EventsDeSelectedHandle(object sender);

        /// <summary>
        /// Defines a delegate to notify holding widget about event double click.
        /// </summary>
        public delegate void EventDoubleClickHandle(object sender, WeeklySchedulerEvent wse);

        /// <summary>
        /// Definces a handler to noti holding widget about editing request when the control is read only.
        /// </summary>
        /// <param name="sender"></param>
        public delegate void EditingWhenReadonlyDelegate(object sender);

        #endregion

        #region CLMEM - class members, events

        /// <summary>
        /// An event to noti holding widget about event selection with all events selected.
        /// </summary>
        public event EventsSelectedHandle OnEventsSelected;

        /// <summary>
        /// An event to noti holding widget about event deselection with all events deselected.
        /// </summary>
        public event EventsDeSelectedHandle OnEventsDeSelected;

        /// <summary>
        /// An event to noti holding widget about event double click.
        /// </summary>
        public event EventDoubleClickHandle OnEventDoubleClick;

        /// <summary>
        /// An event to noti holding widget about editing request when the control is read only.
        /// </summary>
        public event EditingWhenReadonlyDelegate OnEditingWhenReadonly;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        #endregion

        #region CLASSPRT - class portion

        /// <summary>
        /// The scheduler implementation instance reference.
        /// </summary>
        protected SchedulerImplementation m_scheduler;

        /// <summary>
        /// Position in scheduler where left mouse button was pushed down.
        /// </summary>
        protected RALROVOPointF m_mouse_down_position;

        private RALROVOPointF m_last_mouse_up_position;
        private Bitmap m_background;
        private Font m_font;
        private SchedulerSelectionType m_selection_type;
        private int m_color_alpha;
        private float m_max_distance_2_move_in_edit_mode;
        private string m_active_selection_text;
        private int m_active_selection_ID;
        private int m_active_selection_ID_temporary_storage;
        private object m_active_selection_tag;
        private bool m_editable_enabled;
        private bool m_read_only;
        private WeeklySchedulerEvent m_edited_envent;
        private KeyEventArgs m_pressed_key;
        private Hashtable m_default_colors;
        private ArrayList m_edited_events;
        private int m_edited_event_begin;

        /// <summary>
        /// Gets or sets a selection type that defines a shape of the selection during mouse drag operation.
        /// </summary>
        public SchedulerSelectionType SelectionType
        {
            get
            {
                return m_selection_type;
            }
            set
            {
                m_selection_type = value;
            }
        }

        /// <summary>
        /// Gets or sets a schesuler addition style.
        /// </summary>
        public SchedulerAdditionStyle AdditionStyle
        {
            get
            {
                return m_scheduler.AdditionStyle;
            }
            set
            {
                m_scheduler.AdditionStyle = value;
            }
        }

        /// <summary>
        /// Gets or sets an actual selection text wich si used to for events during event adding procedure.
        /// </summary>
        public string ActiveSelectionText
        {
            get
            {
                return m_active_selection_text;
            }
            set
            {
                m_active_selection_text = value;
            }
        }

        /// <summary>
        /// Gets or sets an actual selection ID wich si used to for events during event adding procedure.
        /// </summary>
        public int ActiveSelectionID
        {
            get
            {
                return m_active_selection_ID;
            }
            set
            {
                m_active_selection_ID = value;
                // The ID is also passed to the event storage, and the view is redrawn so the
                // change shows immediately.
                m_scheduler.Events.ActiveSelectionID = value;
                m_scheduler.Redraw();
            }
        }

        /// <summary>
        /// Gets or sets an actual selection tag wich si used to for events during event adding procedure.
        /// </summary>
        public object ActiveSelectionTag
        {
            get
            {
                return m_active_selection_tag;
            }
            set
            {
                m_active_selection_tag = value;
            }
        }

        /// <summary>
        /// Gets or sets a events for the scheduler.
        /// </summary>
        public WeeklySchedulerDataStorage SchedulerEvents
        {
            get
            {
                return m_scheduler.Events;
            }
            set
            {
                m_scheduler.Events = value;
            }
        }
        /// <summary>
        /// Gets all events that are on the currently selected possiton.
        /// </summary>
        public ArrayList SelectedEvents
        {
            get
            {
                // The selection is whatever lies at the last mouse-up position, so it changes with
                // every click, not only with selection changes.
                return m_scheduler.Events.GetAllEventsAtTime(m_scheduler.Position2Sec(m_last_mouse_up_position));
            }
        }

        /// <summary>
        /// If true editing is allowed in terms of modifing events.
        /// </summary>
        public bool Editable
        {
            get
            {
                return m_editable_enabled;
            }
            set
            {
                m_editable_enabled = value;
            }
        }

        /// <summary>
        /// If true editing is allowed in terms of selectiong events.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                return m_read_only;
            }
            set
            {
                m_read_only = value;
            }
        }

       
        
        /// <summary>
        /// Gets or sets legend background color.
        /// </summary>
        public Color LegendBackColor
        {
            get
            {
                return m_scheduler.LegendBackgroundColor;
            }
            set
            {
                m_scheduler.LegendBackgroundColor = value;
            }
        }

        /// <summary>
        /// Gets color hashtable for default event coloring.
        /// </summary>
        [Browsable(false)]
        public Hashtable DefaultColors
        {
            get
            {
                return m_default_colors;
            }
        }

        /// <summary>
        /// Gets and sets background color of the scheduler control.
        /// </summary>
        public override Color BackColor
        {
            get
            {
                return m_scheduler.BackgroundColor;
            }

            set
            {
                // The colour goes to both the base control and the scheduler. The getter reads it
                // back from the scheduler.
                base.BackColor = m_scheduler.BackgroundColor = value;
                m_scheduler.Redraw();
            }
        }

        /// <summary>
        /// Gets and sets foreground color of the scheduler control.
        /// </summary>
        public override Color ForeColor
        {
            get
            {
                return m_scheduler.ForegroundColor;
            }

            set
            {
                base.ForeColor = m_scheduler.ForegroundColor = value;
                m_scheduler.Redraw();
            }
        }

        /// <summary>
        /// Gets and sets minimum time step for user defined events.
        /// </summary>
        public TimeSpan GridTimeStep
        {
            get
            {
                return TimeSpan.FromSeconds(m_scheduler.MinStepInSeconds);
            }
            set
            {
                // Sub-second parts are truncated. For example, 90.7 s becomes 90. The edit-mode
                // pick distance is recalculated from the new step, plus 10. The constructor uses
                // plus 5, so the two paths disagree until this setter runs.
                m_scheduler.MinStepInSeconds = (int)(value.Ticks / TimeSpan.TicksPerSecond);
                m_max_distance_2_move_in_edit_mode = m_scheduler.MinStepInSeconds + 10;
            }
        }

        /// <summary>
        /// Gets actual day under mouse cursor.
        /// </summary>
        public int ActiveDay 
        {
            get
            {
                return m_scheduler.ActiveDay;
            }
        }

        /// <summary>
        /// Gest or sets intention to lock row height or don't.
        /// Adjanced to DaysCount.
        /// </summary>
        public bool LockRowHeight 
        {
            get
            {
                return m_lock_row_height;
            }
            set
            {
                m_lock_row_height = value;
            }
        }

        private bool m_lock_row_height = true;
        /// <summary>
        /// Gets or sets a daystep in scheduler grid. Adjanced to LockRowHeight.
        /// </summary>
        public int DaysCount
        {
            get
            {
                return m_scheduler.DaysCount;
            }
            set
            {
                if (m_lock_row_height)
                {
                    // Integer division: the current height is split into DaysCount + 1 equal rows,
                    // and the extra row is the header or legend. With Height 288 and 7 days, each
                    // row is 288 / 8 = 36, so setting 5 days gives 36 * 6 = 216. The remainder
                    // pixels are dropped and the height is not preserved exactly. This runs before
                    // DaysCount changes because it needs the old count.
                    float height = this.Height / (m_scheduler.DaysCount + 1);
                    this.Height = ((int)(height)) *(value + 1);
                }
                m_scheduler.DaysCount = value;
            }
        }

        /// <summary>
        /// Gets or sets day names. If null then daynames will be cleared.
        /// </summary>
        public ArrayList DaysNames
        {
            get
            {
                return m_scheduler.DaysNames;
            }
            set
            {
                // A null list, an empty list, or a list whose length differs from DaysCount is
                // ignored without any message, and the previous names stay in place. Set DaysCount
                // first, then assign a list of exactly that many names.
                if (value == null || value.Count != m_scheduler.DaysCount ||
                    m_scheduler.DaysCount == 0 || value.Count == 0)
                    return;

                m_scheduler.DaysNames = value;
            }
        }
        #endregion

        #region CLIMPL - class implementation
        #region CLCNS - class constructor
        /// <summary>
		/// Constructor.
		/// </summary>
		public SchedulerControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
            
            m_scheduler = new SchedulerImplementation();
            m_scheduler.BackgroundColor = this.BackColor;
            m_scheduler.ForegroundColor = this.ForeColor;
            m_background = new Bitmap(100,100);
            m_font = new Font("Arial", 10f, FontStyle.Regular);

            // Each redraw of the scheduler bitmap is pushed straight to the screen through
            // DrawBitmap.
            m_scheduler.OnBitmapRedrawn += new BitmapRedrawn(m_graph_OnBitmapRedrawn);
            m_color_alpha = 150;
            // The initial pick distance is the scheduler's default step plus 5. GridTimeStep
            // replaces it with step plus 10.
            m_max_distance_2_move_in_edit_mode = m_scheduler.MinStepInSeconds + 5;
            m_scheduler.AdditionStyle = SchedulerAdditionStyle.Overlaping;
            m_selection_type = SchedulerSelectionType.TimeContinuous;

            m_active_selection_text = "unknown event";
            m_editable_enabled = true;
            m_read_only = false;
            m_edited_envent = null;
            m_pressed_key = null;
            m_edited_events = new ArrayList();
            SetDefaultColors();
		}
        #endregion

        #region CLDES - class destructor

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion

        #region CLHD - class event handler

        private void m_graph_OnBitmapRedrawn(SchedulerImplementation sebder)
        {
            DrawBitmap();
        }
        #endregion

        #region CLDC  - class code
		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Name = "SchedulerControl";
			this.Size = new System.Drawing.Size(496, 288);
			this.Resize += new System.EventHandler(this.SchedulerControl_Resize);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.SchedulerControl_MouseUp);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.SchedulerControl_Paint);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.SchedulerControl_MouseMove);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.SchedulerControl_MouseDown);
			this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.SchedulerControl_KeyPress);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SchedulerControl_KeyDown);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.SchedulerControl_KeyUp);
		}

		#endregion

        #region P- class transparency control code
        /// <summary>
        /// Repaints the scheduler.
        /// </summary>
        public override void Refresh()
        {
            m_scheduler.Redraw();
        }

        /// <summary>
        /// Causes the scheduler to redraw its bitmap and if possible to be redrawn.
        /// </summary>
        public void Redraw()
        {
            m_scheduler.Redraw();
        }
        #endregion

        #region EH - control's event handlers
        private void SchedulerControl_Resize(object sender, System.EventArgs e)
        {
            // The scheduler is resized before the background so that both follow the same new
            // size.
            m_scheduler.Resize(Width, Height);

            if (m_background != null)
                m_background.Dispose();

            // Bitmap cannot have a zero dimension, so a minimised or collapsed control keeps a
            // 100×100 placeholder.
            if (Width != 0 && Height != 0)
                m_background = new Bitmap(Width, Height);
            else
                m_background = new Bitmap(100, 100);
        }

        private void SchedulerControl_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            DrawBitmap();
        }

        /// <summary>
        /// Transofer actual bitmap to the control's screen.
        /// </summary>
        private void DrawBitmap()
        {
            using (Graphics g = CreateGraphics())
                g.DrawImageUnscaled(m_scheduler.Bitmap, 0, 0);
        }

        /// <summary>
        /// A mouse down event handler.
        /// </summary>
        private void SchedulerControl_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Focus();

            // The read-only notice goes out, but the position below is still recorded. Selection
            // and editing are blocked later, in MouseMove and MouseUp.
            if (m_read_only && OnEditingWhenReadonly != null)
            {
                OnEditingWhenReadonly(this);
            }

            m_mouse_down_position.X = e.X;
            m_mouse_down_position.Y = e.Y;
            m_scheduler.Position2Sec(m_mouse_down_position, false);

            {
                //Selected event is resizing now
                GetResizeableEventIfAny(m_mouse_down_position);
            }

            {
                //Editing event  resizing now
                m_edited_event_begin = m_scheduler.Position2Sec(m_mouse_down_position);
            }
        }

        private void SchedulerControl_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            RALROVOPointF act_pos = new RALROVOPointF(e.X, e.Y);
            int act_time = m_scheduler.Position2Sec(act_pos);

            switch (e.Button)
            { 
                case MouseButtons.None :
                    // redraw with mouse over the areas
                    m_scheduler.Events.CancelMouseOver();
                    // For hover, the time is recomputed with the second argument false, the same
                    // form the click and double-click lookups use.
                    act_time = m_scheduler.Position2Sec(act_pos, false);
                    // clear all events touched
                    ArrayList arr = m_scheduler.Events.GetAllEventsAtTime(act_time);
                    foreach (WeeklySchedulerEvent wse in arr)
                    {
                        if (wse.State == EventState.Normal)
                            wse.State = EventState.MouseOver;
                    }                    
                    break;
                case MouseButtons.Left :
                    if (!m_read_only)
                    { 
                        //Ulozi inforamce o editovanych eventach
                       
                        m_scheduler.EditedEvents.Events.Clear();
                        GenerateEvets(m_edited_event_begin, act_time, m_scheduler.EditedEvents.Events);

                        foreach (WeeklySchedulerEvent wse in m_scheduler.EditedEvents.Events)
                        {
                            wse.State = EventState.Editing;
                        }
                    }
                    break;
                default : 
                    //NOP atm.
                    break;
            }
            
            SetUpEventCentreDistances(new Point(e.X, e.Y));
            m_scheduler.Redraw();
        }

        private void SchedulerControl_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            m_last_mouse_up_position = new RALROVOPointF(e.X, e.Y);
            if(!m_read_only)
            {
                if (e.Button == MouseButtons.Left)
                {
                    // Only exact equality of the down and up positions counts as a click. Any
                    // movement is treated as a drag, which commits the edited events.
                    if (m_last_mouse_up_position.Equals(m_mouse_down_position))
                    {
                        // Allow multiple selection.
                        int time = m_scheduler.Position2Sec(m_last_mouse_up_position, false);
                        ArrayList arr = m_scheduler.Events.GetAllEventsAtTime(time);  
                        // A click without Ctrl clears the previous selection, unless the first
                        // event under the cursor is already selected. Ctrl adds to the selection.
                        // Clicking a selected event toggles it off.
                        if (ModifierKeys != Keys.Control)
                        {
                            if (arr.Count > 0)
                            {
                                WeeklySchedulerEvent test = arr[0] as WeeklySchedulerEvent;
                                if (test.State != EventState.Selected)
                                    m_scheduler.Events.CancelSelection();
                            }
                        }
                        // Every event at the clicked time is toggled, not just the topmost one.
                        foreach (WeeklySchedulerEvent tvt in arr)
                        {
                            if (tvt.State == EventState.Selected)
                            {
                                tvt.State = EventState.Normal;
                            }
                            else
                            {
                                tvt.State = EventState.Selected;
                            }
                        }

                        //Event Notification
                        ArrayList selected_events = m_scheduler.Events.GetSelectedEvents();
                        // Exactly one notification fires: selected when any selection remains,
                        // deselected when none does.
                        if (OnEventsSelected != null && selected_events.Count > 0)
                        {
                            OnEventsSelected(this, selected_events);
                        }

                        if (OnEventsDeSelected != null && selected_events.Count == 0)
                        {
                            OnEventsDeSelected(this);
                        }
                    }
                    else
                    {
                        //Moving with selected events
                        m_scheduler.MoveEditedEventsToEvents();
                        // Deselection is always reported after a drag, whether or not events were
                        // moved.
                        if (OnEventsDeSelected != null)
                        {
                            OnEventsDeSelected(this);
                        }
                    }
                }

            }
            m_scheduler.Redraw();
        }
        protected override void OnDoubleClick(EventArgs e)
        {
            
            // The lookup uses the last mouse-up point, since a double-click is preceded by a
            // mouse-up. Only the first event at that time is reported.
            int time = m_scheduler.Position2Sec(m_last_mouse_up_position, false);
            ArrayList arr = m_scheduler.Events.GetAllEventsAtTime(time);

            if (arr != null)
            {
                if (arr.Count > 0)
                {
                    WeeklySchedulerEvent test = arr[0] as WeeklySchedulerEvent;
                    if (test != null && OnEventDoubleClick != null)
                    {
                        OnEventDoubleClick(this, test);
                    }
                }
            }
            base.OnDoubleClick(e);
        }

        protected override void OnMouseLeave(System.EventArgs e)
        {
            foreach (WeeklySchedulerEvent wse in m_scheduler.Events.Events)
            {
                // Leaving the control pushes every event to the maximum distance, so none counts
                // as near the cursor.
                wse.DitanceFromCentre = float.MaxValue;
            }
            Redraw();
            base.OnMouseLeave(e);
        }
        #endregion

        #region RC - auxilarry code
        /// <summary>
        /// Go through events and set up distance of the event from cursor.
        /// </summary>
        /// <param name="mouse_pos">Actual cursor position.</param>
        private void SetUpEventCentreDistances(Point mouse_pos)
        {
            foreach (WeeklySchedulerEvent wse in m_scheduler.Events.Events)
            { 
                // Note: this is a simple selector emualtor and it doesn't take in acount features of the shape which is
                // represented by the event. See GDI+ for complex shapes distance evaluation.
                const float border = 20f;//Size of selector that is considetd as a exclusion zone for wse.
                // The horizontal centre is the midpoint of the event's begin and end x positions.
                float pos = (m_scheduler.Sec2Position(wse.Begin).X + m_scheduler.Sec2Position(wse.End).X)/2.0f;
                // The event is treated as a horizontal band narrowed by 20 px on each side. Inside
                // that band delta_X is 0. Events narrower than 40 px shrink to a point at their
                // centre.
                float width = Math.Max(0, m_scheduler.Sec2XWidth(wse.End - wse.Begin) - border * 2);
                // The horizontal distance is measured from the band's edge, not from its centre,
                // and it is clamped at 0.
                float delta_X = Math.Max(0, Math.Abs(pos - mouse_pos.X) - width/2);
                // Each day of difference between the event's day (Begin / 86400) and the day under
                // the cursor adds 30 to the distance. This way a nearby event on another row ranks
                // behind one on the cursor's own row.
                float delta_Y = Math.Abs(wse.Begin / 86400 - m_scheduler.YPosition2Day(mouse_pos.Y)) * 30 ;
                wse.DitanceFromCentre = delta_X + delta_Y;
            }
        }

        private void SetCursor(RALROVOPointF act_pos)
        {
            this.Cursor = System.Windows.Forms.Cursors.Default;

            if (!m_read_only && m_editable_enabled)
            {
                if (GetResizeableEventIfAny(act_pos) != null)
                {
                    this.Cursor = System.Windows.Forms.Cursors.SizeWE;
                }
                else
                {
                    GetMoveableEventIfAny(act_pos);
                }
            }
        }

        /// <summary>
        /// Gets eventif any on mouse position if distance is less then a limit.
        /// </summary>
        /// <param name="act_pos"></param>
        /// <returns></returns>
        private WeeklySchedulerEvent GetResizeableEventIfAny(RALROVOPointF act_pos)
        {
            WeeklySchedulerEvent wse = m_scheduler.Events.GetNearestEvent(m_scheduler.Position2Sec(act_pos, false));

            // Grabbing needs a selected nearest event that lies closer than the pick distance.
            // GetMoveableEventIfAny uses the opposite test on the same distance, so a point yields
            // either a resize or a move, never both.
            if (m_scheduler.GetDistanceFromNearestEventInPixels(act_pos) < m_max_distance_2_move_in_edit_mode
                && wse != null && wse.State == EventState.Selected)
            {
                //Event er resizing now
                return wse;
            }

            return null;
        }

        /// <summary>
        /// Gets eventif any on mouse position if distance is more then a limit.
        /// </summary>
        /// <param name="act_pos"></param>
        /// <returns></returns>
        private WeeklySchedulerEvent GetMoveableEventIfAny(RALROVOPointF act_pos)
        {
            //Select a event if any under mouse event
            ArrayList array = m_scheduler.Events.GetAllEventsAtTime(m_scheduler.Position2Sec(act_pos));

            if (array != null && array.Count > 0)
            {
                WeeklySchedulerEvent wse = array[0] as WeeklySchedulerEvent;
                if (m_scheduler.GetDistanceFromNearestEventInPixels(act_pos) >= m_max_distance_2_move_in_edit_mode
                    && wse != null && wse.State == EventState.Selected)
                {
                    //Event is moving now
                    return wse;
                }
            }

            return null;
        }
    
        /// <summary>
        /// True when the two points are at least one grid step apart in time.
        /// </summary>
        private bool IsDelayRecognizable(RALROVOPointF a, RALROVOPointF b)
        {
            return Math.Abs(m_scheduler.Position2Sec(a) - m_scheduler.Position2Sec(b)) >= m_scheduler.MinStepInSeconds;            
        }

        /// <summary>
        /// Returns graphics object from the bacground image (that contains scheduler instance as well).
        /// </summary>
        /// <returns>A graphics object from the background image.</returns>
        private Graphics GetGraphicsWithScheduler()
        {
            Graphics dest = Graphics.FromImage(m_background);
            dest.DrawImageUnscaled(m_scheduler.Bitmap, 0, 0);
            return dest;
        }

        /// <summary>
        /// Draw background image onto the scheduler control.
        /// </summary>
        private void DrawBackgrounImageOnScreen()
        {
            Graphics dest = this.CreateGraphics();
            dest.DrawImageUnscaled(m_background, 0, 0);
        }

        public Color GetActualColor(bool use_alpha_chanel)
        {
            Color result = GetColorByID(m_active_selection_ID); 
            // With alpha, events use the shared transparency of 150. Without it they use 250,
            // which is nearly opaque.
            return Color.FromArgb(use_alpha_chanel ? m_color_alpha : 250, result);  
        }

        public Color GetColorByID(int ID)
        {
            // IDs without their own entry fall back to Abs(ID) modulo the table size. With the 17
            // default colours, ID 20 maps to entry 3. This assumes keys 0..Count-1 are all present
            // and the table is non-empty, or the cast of a missing entry fails.
            if (m_default_colors.ContainsKey(ID))
                return (Color)m_default_colors[ID];
            else
                return (Color)m_default_colors[Math.Abs(ID) % m_default_colors.Count];
            
        }

        private ArrayList GenerateEvets(RALROVOPointF beg, RALROVOPointF end)
        {
            return GenerateEvets(beg, end);
        }

        private ArrayList GenerateEvets(int beg, int end, ArrayList list)
        {
            // If a caller passes a list, it is reused and emptied. The MouseMove handler relies on
            // this to replace the edited events in place.
            if (list == null)
                list = new ArrayList();
            else
                list.Clear();

            beg = m_scheduler.Round2Grid(beg);
            end = m_scheduler.Round2Grid(end);
            // A drag shorter than one grid step rounds to a zero-length span and produces no
            // events. The list is still cleared.
            if (beg == end)
                return list;

            if (m_selection_type == SchedulerSelectionType.TimeContinuous)
            {
                // The continuous form passes beg and end in drag order, so a drag leftwards or
                // upwards gives beg > end.
                WeeklySchedulerEvent act_sel = m_scheduler.CreateEvent(beg, end, m_active_selection_ID);
                SetEventActualValues(act_sel);

                list.Add(act_sel);
            }

            if (m_selection_type == SchedulerSelectionType.TimeDaysMatrix)
            {
                // Seconds are counted from the start of the week: day = sec / 86400, time of day =
                // sec % 86400. For example, 100000 s is day 1 at 13600 s (3:46).
                int min_Y = Math.Min(beg, end) / 86400;
                int max_Y = Math.Max(beg, end) / 86400;

                // The drag's rectangle uses the same time-of-day span on every day it covers,
                // whichever corner the drag started from. A drag from Mon 10:00 to Wed 08:00 gives
                // 08:00–10:00 on Mon, Tue and Wed.
                int min_X = Math.Min(beg % 86400, end % 86400);
                int max_X = Math.Max(beg % 86400, end % 86400);

                for (int i = min_Y; i <= max_Y; i++)
                {
                    WeeklySchedulerEvent act_sel = new WeeklySchedulerEvent(min_X + i * 24 * 3600, max_X + i * 24 * 3600, m_active_selection_ID);
                    SetEventActualValues(act_sel);
                    list.Add(act_sel);
                }
            }

            return list;
        }

        private void SetEventActualValues(WeeklySchedulerEvent wse)
        {
            // These values override whatever CreateEvent or the constructor set. The events always
            // take the current active ID, text, tag and semi-transparent colour.
            wse.ID = m_active_selection_ID;
            wse.Name = m_active_selection_text;
            wse.Tag = m_active_selection_tag;
            wse.Color = GetActualColor(true);
        }
        
        private void ActualizeEditedEvent(int pos_sec)
        { 

        }

        private void AddEvents(RALROVOPointF beg, RALROVOPointF end)
        {
            if (m_editable_enabled && m_edited_envent != null)
            {
                // A zero-length edited event is not stored. It remains pending, and the active ID
                // stays unrestored.
                if (m_edited_envent.Begin != m_edited_envent.End)
                {
                    m_scheduler.Events.AddEvent(m_edited_envent);
                    ActiveSelectionID = m_active_selection_ID_temporary_storage;
                    m_edited_envent = null;
                }
            }
            else
            {
                if (m_selection_type == SchedulerSelectionType.TimeContinuous)
                {
                    // The names are swapped (Xend comes from beg), but the Min/Max below makes the
                    // order irrelevant.
                    int Xend = m_scheduler.Position2Sec(beg);
                    int Xbeg = m_scheduler.Position2Sec(end);

                    AddEventWithActualSelectionParams(Math.Min(Xbeg, Xend), Math.Max(Xbeg, Xend));
                }
                if (m_selection_type == SchedulerSelectionType.TimeDaysMatrix)
                {
                    // In the matrix form, the grid snapping is done on screen positions. Rows and
                    // columns are then converted separately.
                    beg = m_scheduler.Round2Grid(beg);
                    end = m_scheduler.Round2Grid(end);

                    int min_Y = m_scheduler.YPosition2Day(Math.Min(beg.Y, end.Y));
                    int max_Y = m_scheduler.YPosition2Day(Math.Max(beg.Y, end.Y));

                    int min_X = m_scheduler.XPosition2Sec(Math.Min(beg.X, end.X));
                    int max_X = m_scheduler.XPosition2Sec(Math.Max(beg.X, end.X));

                    for (int i = min_Y; i <= max_Y; i++)
                        AddEventWithActualSelectionParams(min_X + i * 24 * 3600, max_X + i * 24 * 3600);
                }
            }
        }

        private WeeklySchedulerEvent AddEventWithActualSelectionParams(int beg, int end)
        {
            // An active ID of -1 acts as an eraser: it removes events in the span and adds
            // nothing, returning null.
            if (m_active_selection_ID == -1)
            {
                m_scheduler.Events.EraseEvents(beg, end);
                return null;
            }
            else
                return m_scheduler.Events.AddEvent(beg, end, m_active_selection_ID, m_active_selection_tag,
                    m_active_selection_text, GetActualColor(true));
        }

        public void InitializeWholeWeekWithActualValue()
        { 
            for (int i = 0; i < 7; i++)
            {
                // Each day is filled from its first second to its last, 86399 s later, so
                // neighbouring days do not share a boundary second. This always covers 7 days,
                // whatever DaysCount is.
                AddEventWithActualSelectionParams(i * 24 * 3600, (i + 1) * 24 * 3600 - 1);
            }
        }
        
        /// <summary>
        /// Draw time box into graphics object.
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="text"></param>
        /// <param name="g"></param>
        private void DrawTimeBox(RALROVOPointF pos, string text, Graphics g)
        {
            int sec = m_scheduler.Position2Sec(pos);
            string pos_str = FormateTimeString(sec);
            SizeF text_size = g.MeasureString(pos_str, m_font);
            ArrayList str_arr = new ArrayList();
            // Each event at that second adds one line. The box is as wide as the widest line and
            // as tall as all the lines together.
            foreach (WeeklySchedulerEvent wse in m_scheduler.Events.GetAllEventsAtTime(sec))
            {
                str_arr.Add(wse.Name);
                SizeF event_size = g.MeasureString(wse.Name, m_font);
                text_size.Width = Math.Max(text_size.Width, event_size.Width);
                text_size.Height = text_size.Height + event_size.Height;
            }
            
            // The box starts one cursor width to the right so that the cursor does not cover it.
            RectangleF text_rect = new RectangleF(pos.X + Cursor.Size.Width, pos.Y, text_size.Width, text_size.Height);

            {
                // Adjusts the text box position to be inside the control
                float delta = text_rect.Right - this.Right + 20f;
                if (delta > 0)
                {
                    text_rect.X = text_rect.X - delta;
                    text_rect.Y = Math.Min(text_rect.Y + delta, pos.Y + Cursor.Size.Height);
                }

                if (text_rect.Bottom > this.Bottom - 10)
                {
                    text_rect.Y = pos.Y - 5f - text_rect.Height;
                }

                DrawTimeBoxDrawingImplemntation(g, text_rect, pos_str, str_arr);
            }
        }

        private string FormateTimeString(int sec)
        {
            // This assumes sec lies inside the week. Day indexes DaysNames directly, so a time
            // beyond the named days throws. Minutes use sec % 3600, which is the same as taking
            // the remainder within the day.
            int day = sec / 86400;
            int hour = (sec % 86400) / 3600;
            int min = (sec % 3600) / 60;

            string pos_str = string.Format("{0} {1:d}:{2:00}", m_scheduler.DaysNames[day] as string, hour, min);
            return pos_str;
        }

        /// <summary>
        /// Draw border, cas string, and event from the array into time box.
        /// </summary>
        /// <param name="g">Graphics object to draw onto</param>
        /// <param name="text_rect">Rectangle in graphics object onto draw onto</param>
        /// <param name="cas">Left-top text (date)</param>
        /// <param name="events_strings">Event string at the position</param>
        private void DrawTimeBoxDrawingImplemntation(Graphics g, RectangleF text_rect, string cas, ArrayList events_strings)
        {
            // Frame's color
            using (SolidBrush br = new SolidBrush(Color.WhiteSmoke))
                g.FillRectangle(br, text_rect);

            using (Pen p = new Pen(Color.Black))
                g.DrawRectangle(p, Rectangle.Round(text_rect));

            // Text
            {
                float Y = text_rect.Top;
                using (SolidBrush br = new SolidBrush(Color.Black))
                {
                    g.DrawString(cas, m_font, br, text_rect.Left, Y);
                    Y = Y + g.MeasureString(cas, m_font).Height;
                    foreach (string s in events_strings)
                    {
                        g.DrawString(s, m_font, br, text_rect.Left, Y);
                        Y = Y + g.MeasureString(s, m_font).Height; ;
                    }
                }
            }
        }

        private void SetDefaultColors()
        {
            m_default_colors = new Hashtable();
            m_default_colors[0] = Color.Firebrick;
            m_default_colors[1] = Color.DarkOrange;
            m_default_colors[2] = Color.DarkGreen;
            m_default_colors[3] = Color.DarkMagenta;
            m_default_colors[4] = Color.DarkTurquoise;
            m_default_colors[5] = Color.MediumPurple;
            m_default_colors[6] = Color.BlanchedAlmond;
            m_default_colors[7] = Color.DarkGoldenrod;
            m_default_colors[8] = Color.Yellow;
            m_default_colors[9] = Color.DimGray;
            m_default_colors[10] = Color.GhostWhite;
            m_default_colors[11] = Color.Cornsilk;
            m_default_colors[12] = Color.BurlyWood;
            m_default_colors[13] = Color.ForestGreen;
            m_default_colors[14] = Color.Gray;
            m_default_colors[15] = Color.LemonChiffon;
            m_default_colors[16] = Color.DarkOrchid;
        }
        #endregion

        #region KEYBOARD EVENT HANDLING

        private void SchedulerControl_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            m_pressed_key = e;
        }

        private void SchedulerControl_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            m_pressed_key = null;
        }

        private void SchedulerControl_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
        }
        #endregion

        #endregion

        #endregion

    }
}
