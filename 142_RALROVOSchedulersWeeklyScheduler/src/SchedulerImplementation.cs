/*
 * Renders a weekly timetable into an off-screen bitmap and converts between pixel positions and
 * seconds counted from the start of the week. Two stores feed the drawing: committed events and
 * events under construction. The edited ones are painted last so they sit on top, and
 * MoveEditedEventsToEvents merges them into the committed store. The layout has one header row of
 * hour labels plus one row per day. The grid rectangle computed while drawing the background
 * drives every coordinate conversion, so conversions follow the last Draw. Resize and the
 * DaysCount and LegendBackgroundColor setters call Redraw, which repaints and raises
 * OnBitmapRedrawn.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.Collections;

namespace RALROVO.Schedulers.WeeklyScheduler
{

	public class SchedulerImplementation
	{
		/// <summary>
		/// Setting applies to both stores so committed and edited events lay out alike; the getter
		/// reads the committed store only.
		/// </summary>
		public SchedulerAdditionStyle AdditionStyle
		{
			get {return m_events.AdditionStyle;}
			set 
			{
				m_events.AdditionStyle = value;
				m_edited_events.AdditionStyle = value;
			}
		}
		public Bitmap Bitmap
		{
			get {return m_bitmap; }
		}
		/// <summary>
		/// The setter swaps only the committed store; EditedEvents stays the same instance.
		/// </summary>
		public WeeklySchedulerDataStorage Events
		{
			get {return m_events; }
			set {m_events = value; }
		}
		public WeeklySchedulerDataStorage EditedEvents
		{
			get {return m_edited_events; }
		}

		/// <summary>
		/// Drawing reads one name per day by day index, so the list needs at least DaysCount
		/// entries.
		/// </summary>
		public ArrayList DaysNames
		{
			get {return m_days_names;}
			set {m_days_names = value;} 
		}
		/// <summary>
		/// Fills the grid area; it takes effect on the next Draw because this setter does not
		/// redraw.
		/// </summary>
		public System.Drawing.Color BackgroundColor
		{
			get {return m_back_grid_color;}
			set {m_back_grid_color = value;}
		}
		public System.Drawing.Color LegendBackgroundColor
		{
			get {return m_back_legend_color;}
			set {m_back_legend_color = value; Redraw();}
		}
		public System.Drawing.Color ForegroundColor
		{
			get {return m_grid_pen.Color;}
			set {m_grid_pen.Color = value;}
		}
		/// <summary>
		/// The area right of the day-name column and below the hour header, recomputed on every
		/// background draw.
		/// </summary>
		public RectangleF GridRectangle
		{
			get {return m_grid_rect;}
		}
		/// <summary>
		/// Snap step used by Round2Grid; the default is 600 seconds (10 minutes).
		/// </summary>
		public int MinStepInSeconds
		{
			get{return m_min_step_seconds;}
			set {m_min_step_seconds = value;}
		}
		/// <summary>
		/// -1 means no highlighted day; otherwise a day index whose name cell is highlighted.
		/// </summary>
		public int ActiveDay
		{
			set {m_active_day = value;}
			get {return m_active_day;}
		}
		public int DaysCount
		{
			get {return m_days_count;}
			// Negative values are ignored but still redraw. Names are rebuilt as the seven
			// defaults plus "Nth. day" entries from 8 up, so a count of 9 adds "8th. day" and
			// "9th. day"; counts below 7 keep all seven names.
			set {if (value >= 0 ) 
				 {
					 m_days_count = value;
					 SetDefaultWeekNames();
					 for (int i=8; i <= m_days_count;i++)
						 m_days_names.Add(i.ToString()+"th. day");
				 }
				 Redraw();
			}
		}
		public event BitmapRedrawn OnBitmapRedrawn;

		//fields
		private WeeklySchedulerDataStorage m_events;
		/// <summary>
		/// Events being created or edited, drawn over all committed events.
		/// </summary>
		private WeeklySchedulerDataStorage m_edited_events;
		private Bitmap		m_bitmap;
		/// <summary>
		/// Bound to m_bitmap and recreated whenever Resize makes a new bitmap.
		/// </summary>
		private Graphics	m_graphics;

		private int m_width, m_height; //m_bitmap parameters

		private	Color m_back_legend_color, m_back_grid_color;
		private Pen m_grid_pen;
		private Font m_font;
     
		private RectangleF m_grid_rect;
		private ArrayList m_days_names;

		private string m_hour_string;
		private int m_min_step_seconds;
		private int m_active_day = -1;

		/// <summary>
		/// When not empty, Draw overlays this text in the top-left corner.
		/// </summary>
		public string m_debuging_information;
		private int m_days_count;
		//methodssssssss
		public SchedulerImplementation()
		{
			m_events = new WeeklySchedulerDataStorage();
			m_edited_events = new WeeklySchedulerDataStorage();
			m_days_names = new ArrayList();

			m_grid_pen = new Pen(Color.Gray);
			m_back_grid_color = Color.WhiteSmoke;
			m_back_legend_color = Color.Wheat;
			m_grid_pen.DashStyle = DashStyle.Dash;
			m_grid_pen.Width = 1.4f;

			m_font = new Font("Arial", 10, FontStyle.Regular);

			m_days_count = 7;
			SetDefaultWeekNames();

			m_hour_string = "h.";

			m_min_step_seconds = 10*60; 
			// Creates the bitmap and draws once.
			this.Resize(100, 100);


			// Overwrites the grid rectangle computed by the draw inside Resize; the next Draw
			// recomputes it from the bitmap size.
			m_grid_rect = new RectangleF(0, 0, 100, 100);
			
			m_debuging_information = "";
		}
		/// <summary>
		/// Clears first so repeated calls do not duplicate names.
		/// </summary>
		private void SetDefaultWeekNames()
		{	m_days_names.Clear();
			m_days_names.Add("Monday");
			m_days_names.Add("Tuesday");
			m_days_names.Add("Wednesday");
			m_days_names.Add("Thursday");
			m_days_names.Add("Friday");
			m_days_names.Add("Saturday");
			m_days_names.Add("Sunday");
		}
		/// <summary>
		/// Sizes are floored at 10 pixels, so Resize(0, 300) gives a 10x300 bitmap; the old bitmap
		/// is disposed before being replaced.
		/// </summary>
		public void Resize(int new_size_x, int new_size_y)
		{
			if (m_bitmap != null)
				m_bitmap.Dispose();
			
			m_width = Math.Max(new_size_x,10);
			m_height = Math.Max(new_size_y,10);
			m_bitmap = new Bitmap(m_width, m_height);
			m_graphics = Graphics.FromImage(m_bitmap);
			this.Redraw();
		}
		public void Redraw()
		{
			this.Draw();
			if (OnBitmapRedrawn != null)
				OnBitmapRedrawn(this);
		}
		/// <summary>
		/// Order matters: background, then events, then debug text, so each layer paints over the
		/// previous one.
		/// </summary>
		public void Draw()
		{
			DrawBackground();
			DrawEvents();

			if (m_debuging_information == "")
				return;
			SizeF temp_size = m_graphics.MeasureString(m_debuging_information, m_font);
			using(SolidBrush brush = new SolidBrush(Color.WhiteSmoke))
			{
				m_graphics.FillRectangle(brush, 0, 0, temp_size.Width, temp_size.Height) ;
			}
			using(SolidBrush brush = new SolidBrush(Color.Black))
			{
				m_graphics.DrawString(m_debuging_information,m_font,brush, 0, 0) ;
			}

		}
		/// <summary>
		/// The legend colour fills the whole bitmap. The day rows then paint the grid area over it,
		/// and the hour lines come last so they cross the day rows. The border uses width-1 and
		/// height-1 so it stays inside the bitmap.
		/// </summary>
		private void DrawBackground()
		{
			//clearing all
			m_graphics.FillRectangle(new SolidBrush(m_back_legend_color), 0,0, m_width, m_height);
			DrawBackgroundDays();
			using(Pen pen = new Pen(Color.Black))
				m_graphics.DrawRectangle(pen, 0,0,m_width-1,m_height-1);
			DrawBackgroundHours();
		}
		/// <summary>
		/// A first pass measures the widest day name; the grid starts 10 pixels right of it and one
		/// row down. Day i-1 occupies row i, because row 0 is the hour header.
		/// </summary>
		private void DrawBackgroundDays()
		{
			float day_height = DayHeight();
			SizeF string_size;
			float max_day_string_width = 0;

			for (int i=1; i <= m_days_count; i++)
				max_day_string_width 
					= Math.Max(max_day_string_width, m_graphics.MeasureString(m_days_names[i-1] as string, m_font).Width) ;

			this.m_grid_rect 
				= new RectangleF(10+max_day_string_width,day_height 
				,m_width - (10+max_day_string_width)
				,m_height - day_height);
			m_graphics.FillRectangle(new SolidBrush(m_back_grid_color), this.m_grid_rect);

			for (int i=1; i <= m_days_count; i++)
			{
				// The line above the first day is the grid's top edge, drawn in black by
				// DrawBackgroundHours.
				if (i != 1)
					m_graphics.DrawLine(m_grid_pen, 0,i*day_height,m_width,i*day_height);

				string_size = m_graphics.MeasureString(m_days_names[i-1] as string, m_font); 
				max_day_string_width = Math.Max(max_day_string_width,string_size.Width );

				using(SolidBrush brush = new SolidBrush(Color.Black))
				{
					m_graphics.DrawString(m_days_names[i-1] as string, m_font, brush, 5, i*day_height+(day_height-string_size.Height)/2);
				}
			}

			//drawing active day
			if (m_active_day != -1)
			{
				float line_width = 2;

				// Row m_active_day+1, inset by 2 pixels and spanning only the name column.
				RectangleF rect = new RectangleF(line_width, DayHeight()*(m_active_day+1) + line_width
					,GridRectangle.Left - line_width*2, DayHeight() - line_width*2);
				using (Pen pen = new Pen(Color.Blue))
				{
					m_graphics.DrawRectangle(pen,Rectangle.Round(rect));
				}
				using (SolidBrush brush = new SolidBrush(Color.FromArgb(70, Color.Blue)))
				{
					m_graphics.FillRectangle(brush,Rectangle.Round(rect));
				}
			}
		}
		/// <summary>
		/// Each hour label drops its suffix when it is wider than one hour column. A label is drawn
		/// only if it starts right of where the previous drawn label ended, so crowded labels are
		/// skipped instead of overlapping.
		/// </summary>
		private void DrawBackgroundHours()
		{
			float x_position;
			SizeF hour_string_size;
			string hour_string;
			float hour_width = Sec2XWidth(60*60);
            float max_right_position = 0;

			for (int i=0; i <24; i++)
			{
				x_position = Sec2XPosition(i*60*60);
				hour_string = i.ToString()+" " + m_hour_string;
				hour_string_size = m_graphics.MeasureString(hour_string,m_font); 
				if (hour_string_size.Width > hour_width)
				{
					hour_string = i.ToString();
					hour_string_size = m_graphics.MeasureString(hour_string,m_font);
				}
				
				if (i != 0)
					m_graphics.DrawLine(m_grid_pen, x_position, 0, x_position, m_height);

                if (x_position > max_right_position)
                    using(SolidBrush brush = new SolidBrush(Color.Black))
                    {
                        m_graphics.DrawString(hour_string,m_font,brush, x_position-1
                            ,(this.DayHeight()-hour_string_size.Height)/2);
                        max_right_position = x_position + hour_string_size.Width - 2;
                    }
			}
			using(Pen pen = new Pen(Color.Black))
			{
				// The black lines along the grid's left and top edges separate it from the name
				// column and hour header.
				m_graphics.DrawLine(pen, (int)m_grid_rect.Left, 0,(int)m_grid_rect.Left,m_height);
				m_graphics.DrawLine(pen, 0,(int)m_grid_rect.Top,m_width, (int)m_grid_rect.Top);
			}
		}
		/// <summary>
		/// Four passes set the z-order: normal and editing events, then mouse-over, then selected,
		/// then every edited event whatever its state. Each later pass paints over the earlier
		/// ones.
		/// </summary>
		private void DrawEvents()
		{

			ArrayList events_in_day;
			for (int day_number = 0; day_number < m_days_count; day_number ++)
			{
				events_in_day = m_events.GetAllEventsInDay(day_number);
				foreach (WeeklySchedulerEvent wse in events_in_day)
				{
					if (wse.State == EventState.Normal || wse.State == EventState.Editing)
						DrawEventInDay(day_number, wse, m_graphics);
				}
			}
			for (int day_number = 0; day_number < m_days_count; day_number ++)
			{
				events_in_day = m_events.GetAllEventsInDay(day_number);
				foreach (WeeklySchedulerEvent wse in events_in_day)
				{
					if (wse.State == EventState.MouseOver)
						DrawEventInDay(day_number, wse, m_graphics);
				}
			}
			for (int day_number = 0; day_number < m_days_count; day_number ++)
			{
				events_in_day = m_events.GetAllEventsInDay(day_number);
				foreach (WeeklySchedulerEvent wse in events_in_day)
				{
					if (wse.State == EventState.Selected)
						DrawEventInDay(day_number, wse, m_graphics);
				}
			}
			for (int day_number = 0; day_number < m_days_count; day_number ++)
			{
				events_in_day = m_edited_events.GetAllEventsInDay(day_number);
				foreach (WeeklySchedulerEvent wse in events_in_day)
				{
					DrawEventInDay(day_number, wse, m_graphics);
				}
			}
		}
		private void DrawEventInDay(int day, WeeklySchedulerEvent wse, Graphics g)
		{
			int cropped_norm_beg = 0, cropped_norm_end = 0;
			// CropDay fills the event's bounds within this day; both values are used as seconds
			// below.
			wse.CropDay(day,ref cropped_norm_beg, ref cropped_norm_end);

			RALROVOPointF left_up = this.Sec2Position(cropped_norm_beg); 
			float day_height = this.DayHeight();
			// In vertical style each row is split into equal bands, one per used ID. Example: 3
			// used IDs, this ID at index 1 and a 60-pixel row give a 20-pixel band starting 20
			// pixels down. ID -1 and unlisted IDs take the full row.
			if (this.m_events.AdditionStyle == SchedulerAdditionStyle.VERTICAL && wse.ID != -1)
			{
				ArrayList used_ids = m_events.GetUsedIDs();
				if (used_ids.IndexOf(wse.ID) != -1)
				{
					day_height /= used_ids.Count;
					left_up.Y += used_ids.IndexOf(wse.ID)*day_height;
				}
			}
			RectangleF event_rect = new RectangleF(left_up.X,left_up.Y
				,this.Sec2XWidth(cropped_norm_end-cropped_norm_beg), day_height);

			// States not listed here are not drawn; Editing gets no centre text background.
			switch (wse.State)
			{
					//drawing in state normal
				case EventState.Normal:
					g.FillRectangle(new SolidBrush(Color.FromArgb(150,wse.Color)), event_rect);
					this.DrawCentreStringsBackground(event_rect, wse, g);
					this.DrawStringInsideRect(g, wse.Name, event_rect,wse.Color, false, true);
					break;

				case EventState.MouseOver:
					g.FillRectangle(new HatchBrush(HatchStyle.Percent25,Color.FromArgb(150,wse.Color)
						,Color.FromArgb(130,wse.Color)),event_rect);
					this.DrawCentreStringsBackground(event_rect, wse, g);
					this.DrawStringInsideRect(g, wse.Name, event_rect,wse.Color, false, false);
					break;

				case EventState.Selected:
					g.FillRectangle(new SolidBrush(Color.FromArgb(210,wse.Color)), event_rect);
					this.DrawCentreStringsBackground(event_rect, wse, g);
					this.DrawStringInsideRect(g, wse.Name, event_rect,wse.Color, true, false);
					this.DrawBeginEndStrings(event_rect, left_up, wse, g);
					break;

				case EventState.Editing:
					g.FillRectangle(new HatchBrush(HatchStyle.WideUpwardDiagonal,Color.FromArgb(150,wse.Color)
						,Color.FromArgb(130,wse.Color)),event_rect);
					this.DrawStringInsideRect(g, wse.Name, event_rect,wse.Color, false, false);
					this.DrawBeginEndStrings(event_rect, left_up, wse, g);
					break;
			}	
		}

		/// <summary>
		/// Mouse-over and selected events measure the full name; others measure it constrained to
		/// the event rectangle.
		/// </summary>
		private void DrawCentreStringsBackground(RectangleF rect, WeeklySchedulerEvent wse, Graphics g)
		{			
			SizeF full_string_size;
			if (wse.State == EventState.MouseOver || wse.State == EventState.Selected)
				full_string_size= g.MeasureString(wse.Name, m_font);
			else
				full_string_size = g.MeasureString(wse.Name, m_font, new SizeF(rect.Width, rect.Height));

			RectangleF text_rect = new RectangleF(rect.Left+(rect.Width-full_string_size.Width)/2
				,rect.Top+(rect.Height-full_string_size.Height)/2
				,full_string_size.Width
				,full_string_size.Height);

			// Opacity falls with distance: d=0 gives atan(1), so col 191; d=30 gives 127; a very
			// large d approaches 0.
			double alpha = Math.Atan((30-wse.DitanceFromCentre)/30);
			int col = (int)((alpha+Math.PI/2)*(255/Math.PI));
			col = Math.Max(Math.Min(255,col),0);

			if (wse.State == EventState.Selected)
				col = 255;

			using (Brush brush = new SolidBrush(Color.FromArgb(col,Color.White)))
				g.FillRectangle(brush,text_rect);
			// Mouse-over gets a border only when a distance has been set, that is, when it is not
			// float.MaxValue; selected events always get one.
			if (wse.State == EventState.MouseOver && wse.DitanceFromCentre != float.MaxValue ||
				wse.State == EventState.Selected)
				using (Pen pen = new Pen(Color.Firebrick))
					g.DrawRectangle(pen,Rectangle.Round(text_rect));
		}

		/// <summary>
		/// Times are shown as hour:minute within the day. Example: Begin 95400 gives
		/// 95400%86400=9000, shown as "&lt;2:30". The end label is pulled left to stay inside the
		/// bitmap, and the begin label sits just left of the rectangle.
		/// </summary>
		private void DrawBeginEndStrings(RectangleF rect, RALROVOPointF beg_pos, WeeklySchedulerEvent wse, Graphics g)
		{
			string s_beg = string.Format("<{0:d}:{1:00}",wse.Begin%(3600*24)/3600,(wse.Begin%3600)/60);
			string s_end = string.Format("{0:d}:{1:00}>",wse.End%(3600*24)/3600,(wse.End%3600)/60);

			SizeF s_beg_size = g.MeasureString(s_beg, m_font);
			SizeF s_end_size = g.MeasureString(s_end, m_font);

			RectangleF beg_rect = new RectangleF(
				rect.Left-s_beg_size.Width-1,
				rect.Top+(rect.Height - s_beg_size.Height)/2,
				s_beg_size.Width,
				s_beg_size.Height);	
					
			RectangleF end_rect = new RectangleF(
				Math.Min(rect.Right+1, m_width-s_end_size.Width-1),
				rect.Top+(rect.Height - s_end_size.Height)/2,
				s_end_size.Width,
				s_end_size.Height);

			g.FillRectangle(System.Drawing.Brushes.WhiteSmoke, beg_rect);
			g.DrawRectangle(System.Drawing.Pens.Firebrick, Rectangle.Round(beg_rect));

			g.FillRectangle(System.Drawing.Brushes.WhiteSmoke, end_rect);
			g.DrawRectangle(System.Drawing.Pens.Firebrick, Rectangle.Round(end_rect));

			g.DrawString(s_beg, m_font, System.Drawing.Brushes.Black, beg_rect.Left, beg_rect.Top);
			g.DrawString(s_end, m_font, System.Drawing.Brushes.Black, end_rect.Left, end_rect.Top);
		}

		/// <summary>
		/// With clipping, the text is laid out inside the rectangle. Without clipping, the full
		/// string is measured and centred by hand, so it can spill past the rectangle. Bold uses a
		/// temporary font.
		/// </summary>
		private void DrawStringInsideRect(Graphics g, string text, RectangleF rect, Color color, bool bold, bool clipping)
		{
			using(Font font = new Font(m_font.Name,m_font.Size, bold?FontStyle.Bold: FontStyle.Regular))
			{
				StringFormat format= new StringFormat();
				format.Alignment = StringAlignment.Center;
				format.LineAlignment = StringAlignment.Center;
				
				using (SolidBrush brush = new SolidBrush(Color.Black))
				{
					if (clipping)
						g.DrawString(text, font, brush, rect, format);
					else
					{
						SizeF full_string_size = g.MeasureString(text, font);
						Rectangle sr = new Rectangle(
							(int)(rect.Left+(rect.Width-	full_string_size.Width)/2),
							(int)(rect.Top+(rect.Height-	full_string_size.Height)/2),
							(int)(	full_string_size.Width),
							(int)( full_string_size.Height));
						g.DrawString(text, font, brush, sr.Left, sr.Top);
					}
				}
			}
		}
        
		/// <summary>
		/// Seconds wrap over the whole span of DaysCount days. Y is the top of the day's row,
		/// offset by the header. Example with 7 days: 90000 is day 1, 3600 seconds in, so y =
		/// 2*DayHeight and x is 1/24 of the grid width from its left.
		/// </summary>
		public RALROVOPointF Sec2Position(int sec)
		{
			sec %= (24*3600*m_days_count);
			return new RALROVOPointF(Sec2XPosition(sec), (sec/(24*3600)+1)*DayHeight());
		}
		/// <summary>
		/// Maps time of day linearly across the grid width.
		/// </summary>
		private float Sec2XPosition(int sec)
		{
			sec %= (24*3600);
			return m_grid_rect.Width/86400F*sec + m_grid_rect.Left;
		}
		/// <summary>
		/// The duration is reduced modulo one day before scaling.
		/// </summary>
		public float Sec2XWidth(int sec)
		{
			sec %= (24*3600);
			return m_grid_rect.Width/86400F*sec;
		}
		/// <summary>
		/// One extra row is reserved for the hour header: 400 pixels over 7 days gives 50-pixel
		/// rows.
		/// </summary>
		public float DayHeight()
		{
			return (float)m_height/(float)(m_days_count+1);
		}

		public int Position2Sec(RALROVOPointF pos)
		{
			return Position2Sec(pos, true);
		}

		/// <summary>
		/// Only the x part is rounded; the day comes from the row under y.
		/// </summary>
		public int Position2Sec(RALROVOPointF pos, bool round)
		{
			return this.XPosition2Sec(pos.X, round) + 86400*this.YPosition2Day(pos.Y);
		}
		public int XPosition2Sec(float x)
		{return this.XPosition2Sec(x, true);}
		/// <summary>
		/// X is clamped to the grid and the result capped at 86399, so the right edge stays in the
		/// same day. Example: grid left 100, width 480, x=340 gives 240/480*86400 = 43200 (noon).
		/// </summary>
		public int XPosition2Sec(float x, bool round)
		{
			x -= this.m_grid_rect.Left;
			x = Math.Max(x, 0);
			x = Math.Min(x, m_grid_rect.Width);
			int sec = (int)(x/m_grid_rect.Width*86400.0);
			if (round)
				sec = this.Round2Grid(sec);
			if (sec >= 86400)
				sec = 86400-1;
			return sec;
		}
		/// <summary>
		/// Clamps to days 0 through DaysCount-1, so the header and the area below the last row map
		/// to the edge days.
		/// </summary>
		public int YPosition2Day(float y)
		{
			y -= this.m_grid_rect.Top;
			int day = (int)(y/this.DayHeight());
			day = Math.Max(day, 0);
			day = Math.Min(day, this.m_days_count-1);
			return day;
		}

		/// <summary>
		/// Snaps to the nearest step. Within half a step of midnight it returns the day's last
		/// second, and rounding up onto midnight steps back one second so the value stays in its
		/// day. With a 600-second step: 1250 becomes 1200, 1500 becomes 1800, and 86200 becomes
		/// 86399.
		/// </summary>
		public int Round2Grid(int sec)
		{
			if (sec%(24*3600) + this.m_min_step_seconds/2 > 24*3600)
				return sec - sec%(24*3600) + (24*3600 - 1);
			if (sec%m_min_step_seconds < m_min_step_seconds/2)
				return sec - sec%m_min_step_seconds;
			else
			{
				int _sec = sec - sec%m_min_step_seconds + m_min_step_seconds;
				if (_sec%(24*3600) == 0) --_sec;
				return _sec ;
			}
		}
		public RALROVOPointF Round2Grid(RALROVOPointF pos)
		{
			return Sec2Position(this.Round2Grid(this.Position2Sec(pos)));
		}
		/// <summary>
		/// Both positions are converted with rounding to the grid.
		/// </summary>
		public WeeklySchedulerEvent CreateEvent(RALROVOPointF beg_pos, RALROVOPointF end_pos, int ID)
		{
			return CreateEvent(this.Position2Sec(beg_pos),this.Position2Sec(end_pos), ID);
		}
		/// <summary>
		/// Endpoints are swapped when needed, so begin is never after end whatever the drag
		/// direction.
		/// </summary>
		public WeeklySchedulerEvent CreateEvent(int beg, int end, int ID)
		{
			if (beg > end)
			{
				int t = beg;
				beg =  end;
				end = t;
			}
			return new WeeklySchedulerEvent(beg, end, ID);
		}

		/// <summary>
		/// Returns int.MaxValue when there is no event; otherwise the distance to whichever
		/// endpoint is closer.
		/// </summary>
		public int GetDistanceFromNearestEventInSec(int pos_sec)
		{
			WeeklySchedulerEvent nearest_event= this.Events.GetNearestEvent(pos_sec);
			if (nearest_event == null)
				return int.MaxValue ;
			return Math.Min(Math.Abs(pos_sec-nearest_event.Begin), Math.Abs(pos_sec-nearest_event.End));
		}
		
		/// <summary>
		/// Returns the same seconds distance for the rounded position under pos; no pixel scaling
		/// is applied.
		/// </summary>
		public float GetDistanceFromNearestEventInPixels(RALROVOPointF pos)
		{
			int pos_sec = this.Position2Sec(pos);
			return	GetDistanceFromNearestEventInSec(pos_sec);
		}

		/// <summary>
		/// Clears the committed selection first. Zero-length edited events are dropped, and moved
		/// ones are reset to Normal. The edited list is cleared only after the loop, since it
		/// cannot change during the foreach.
		/// </summary>
		public void MoveEditedEventsToEvents()
		{
			m_events.CancelSelection();
			foreach (WeeklySchedulerEvent e in m_edited_events.Events)
                if (e.Begin != e.End)
                {
                    e.State = EventState.Normal;
                    m_events.AddEvent(e);
                }
			m_edited_events.Events.Clear();
		}
	}
}
