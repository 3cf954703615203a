/*
 * Renders bar charts and line functions into an owned GDI+ bitmap and maps mouse positions back to
 * the bars drawn there. Bars live in the bar storage and functions in an ArrayList;
 * RecountBeginEnd and RecountGraphMaxMin derive the x span and the value range from them, and
 * ShowAllData resets the shown value range to that full range before drawing. Draw first sizes the
 * bars rectangle, then paints background, grid, axis names, bars in the current BarsKind,
 * functions, limit lines and info boxes onto the same bitmap. The value/pixel converters depend on
 * that rectangle and on the shown range, and return -1 when either is degenerate. OnBitmapRedrawn
 * fires from ShowAllData, Redraw, Resize and MouseMoveEvent, but not from Draw itself or the
 * display setters that call it.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Collections;

namespace RALROVO.Graphs.Implementation.Bar
{
	/// <summary>
	/// Owns m_internal_image; Dispose or the finalizer disposes it, so the bitmap from BitmapBuffer
	/// stops being usable once the graph is disposed.
	/// </summary>
	public class BarGraph: IDisposable
	{
		/// <summary>
		/// Constructed with this graph as its owner; iterated both as GraphValue and as
		/// GraphBarValue, and its last element is what GraphBarsEnd reads.
		/// </summary>
		BarValuesStorage m_bar_value_list;
		/// <summary>
		/// Holds the GraphFunctionValue objects created by AddFunctionValue; Draw paints them after
		/// the bars so their lines lie on top.
		/// </summary>
		ArrayList m_function_value_list;

		/// <summary>
		/// Parallel style tables indexed by sub-bar index, one for active (selected) sub-bars and
		/// one for the rest; both are sized to m_max_possible_subbars_count and filled in the
		/// constructor.
		/// </summary>
		BarDrawingProperties[] m_active_bar_drawing_properties;
		BarDrawingProperties[] m_inactive_bar_drawing_properties;

		public bool _Add_Bars_and_other_data_functions_are_in_DataBuffer;

		/// <summary>
		/// List of NamedLimit drawn by DrawValueLimits as horizontal lines; setting it to null
		/// makes DrawValueLimits skip the Y limits.
		/// </summary>
		public ArrayList YLimits
		{
			get	{ return m_y_limits; }
			set { m_y_limits = value; }
		}
		/// <summary>
		/// List of NamedLimit drawn as vertical lines across the bars rectangle; null skips them.
		/// </summary>
		public ArrayList XLimits
		{
			get	{ return m_x_limits; }
			set { m_x_limits = value; }
		}

		/// <summary>
		/// Fixed at 3 in the constructor; it sizes both style tables and bounds the index accepted
		/// by GetDrawingProperties and SetBarFillColor.
		/// </summary>
		int m_max_possible_subbars_count;
		/// <summary>
		/// Largest sub-value count over all bars, refreshed only by RecountGraphMaxMin; it is the
		/// divisor of the per-level alpha step in Draw3DBarRectangle.
		/// </summary>
		int m_max_sub_values_count;

		/// <summary>
		/// graph beginning
		/// </summary>
		double m_begin;
		
		/// <summary>
		/// graph end
		/// </summary>
		double m_end;
		
		/// <summary> 
		/// current graph V - begin value
		/// </summary>
		double m_min_shown_value;
		
		/// <summary> 
		/// current graph V - end value
		/// </summary>
		double m_max_shown_value;
		
		/// <summary> 
		/// (m_max_shown_value-m_min_shown_value) 
		/// </summary>
		double m_shown_value_difference;
		
		/// <summary>
		///  max bar duration for all bars
		/// </summary>
		double m_max_bar_duration;

		//graph size
		int m_width;
		int m_height;
		// rectangle for painting
		Rectangle m_bars_rect = new Rectangle(0,0,0,0);
		/// <summary>
		/// One flag per pixel column of the image; true means the column already holds a bottom
		/// label or lies outside the bars rectangle, so later labels touching it are skipped. Its
		/// length follows the width and is reallocated in Resize.
		/// </summary>
		bool[] m_x_legend_fit;

		/// <summary>
		/// Every drawing helper opens its own Graphics on this bitmap; Resize replaces it and
		/// HorizontalOrientation rotates it in place.
		/// </summary>
		Bitmap m_internal_image;
		Font	m_font;
		string m_units;
		Color m_background;
		SolidBrush m_background_brush;

		public Rectangle BarsRectangle
		{
			get { return m_bars_rect ; }
		}
		public double GraphBegin
		{
			get { return m_begin; }
		}
		public double GraphEnd
		{
			get { return m_end; }
		}
		/// <summary>
		/// Negative when there is no data, because RecountBeginEnd then leaves begin at
		/// double.MaxValue and end at double.MinValue.
		/// </summary>
		public double GraphDuration
		{
			get {return m_end - m_begin;}
		}
		/// <summary>
		/// Uses the storage's last element, not the largest end, so the result is that bar's Begin
		/// + Duration (begin 10, duration 2 gives 12); an empty storage or a null last entry gives
		/// 0.
		/// </summary>
		public double GraphBarsEnd()
		{
			if(m_bar_value_list.Count == 0)
				return 0;
			GraphBarValue gbv = m_bar_value_list[m_bar_value_list.Count - 1];

			if(gbv != null)
				return gbv.Begin + gbv.Duration; 
			else
				return 0;
		}
		/// <summary>
		/// Keeps min below max by pushing max to value + 1 when the new min exceeds it: with max
		/// 50, setting 80 gives max 81 and a difference of 1. Setting min equal to max leaves a
		/// difference of 0, which makes YValue2Pixels return -1.
		/// </summary>
		public double ShownMin
		{
			get { return m_min_shown_value; }
			set 
			{
				if(m_max_shown_value < value)
					m_max_shown_value = value + 1; 
				m_min_shown_value = value; 
				m_shown_value_difference = m_max_shown_value - m_min_shown_value;
			}
		}
		/// <summary>
		/// Mirror of ShownMin: a max below the current min drags min to value - 1, so with min 20,
		/// setting 5 gives min 4.
		/// </summary>
		public double ShownMax
		{
			get { return m_max_shown_value; }
			set	
			{
				if(m_min_shown_value > value)
					m_min_shown_value = value - 1; 
				m_max_shown_value = value; 
				m_shown_value_difference = m_max_shown_value - m_min_shown_value;
			}
		}
		/// <summary>
		/// Recounts on every read, which also resets the full value range and, in Behind mode, the
		/// top margin as a side effect.
		/// </summary>
		public int GetMaxSubValuesCount
		{
			get
			{
				// max may be old
				// reqount it
				RecountGraphMaxMin();
				return m_max_sub_values_count;
			}
		}
		public double GetMaxBarDuration
		{
			get { return m_max_bar_duration; }
		}

		/// <summary>
		/// Replaces the brush on each set; nothing is repainted until the next Draw.
		/// </summary>
		public Color BackgroundColor
		{
			get	{ return m_background; }
			set
			{
				m_background = value;
				m_background_brush = new System.Drawing.SolidBrush(value);
			}
		}
		public static Font m_default_font = new Font("Arial", 10);

		/// <summary>
		/// Same test Draw uses to decide between the no-data view and the normal chart.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				if(m_bar_value_list.Count == 0 && m_function_value_list.Count == 0)
					return true;
				else
					return false;
			}
		}

		//events
		public event BitmapRedrawn OnBitmapRedrawn;
			
		public int Width
		{
			get {return m_width;}
		}
		public int Height
		{
			get {return m_height;}
		}
		public Bitmap BitmapBuffer
		{
			get {return m_internal_image;}
		}
		
		
		public BarValuesStorage DataBuffer
		{
			get {return m_bar_value_list;}
		}
		public ArrayList FunctionValues
		{
			get {return m_function_value_list;}
		}
		
		/// <summary>
		///	graph zero - ground level
		/// </summary>
		double m_ground_level;

		/// <summary>
		/// return ground level
		/// </summary>
		public double Zero
		{
			get { return m_ground_level;}
			set {m_ground_level = value;}
		}

		/// <summary>
		///  m_ground_level is Height * m_max_value_offset /2 away from graph top
		/// (Height * m_max_value_offset / 2) is also offset from top when showing legends
		/// </summary>
		float m_max_value_offset;

		/// <summary>
		/// returns calculated value of space on top and bottom, depends on graph height
		/// </summary>
		public float FreeSpaceOnTopAndBottomOfGraph
		{
			get {return m_max_value_offset;}
			set {m_max_value_offset = value;}
		}


		/// <summary>
		/// Pixels removed from each bar's slot; GetBarBeginPosition shifts the bar right by half of
		/// it, so a 20 px slot with offset 4 becomes a 16 px bar starting 2 px in.
		/// </summary>
		int m_bars_offset;
		/// <summary>
		/// Pixel gap between neighbouring sub-bars of one bar in NextTo and Behind modes.
		/// </summary>
		int m_bars_nextto_offset;
		/// <summary>
		/// Margin above the bars rectangle; SolveBarsRectangleSize uses it as the rectangle's Y,
		/// and Behind mode raises it by the 3D depth.
		/// </summary>
		int m_dummy_space_on_top;
		/// <summary>
		/// Gap between the bars rectangle bottom and the bottom axis line, under which the bar
		/// names are written.
		/// </summary>
		int m_dummy_space_on_bottom;
		/// <summary>
		/// Distance by which SolveInfoBoxPlacement moves an info box away from the sub-bar top it
		/// points at.
		/// </summary>
		int m_bar_info_arrow_lenght;

		/// <summary>
		/// space between two bars - just black space, no legend label
		/// </summary>
		public int SpacesBetweenBars
		{
			get {return m_bars_offset;}
			set {m_bars_offset = value;}
		}
		
		/// <summary>
		/// offset between two bar legends
		/// </summary>
		int m_value_legend_offset;

		
		/// <summary>
		/// return offset between two bar legends
		/// </summary>
		public int SpacesBetweenValuesLegend
		{
			get {return m_value_legend_offset;}
			set {m_value_legend_offset = value;}
		}

		/// <summary>
		/// get or set unit info, like 'meter(s)', 'litter(s)', ...
		/// </summary>
		public string Units
		{
			get {return m_units;}
			set {m_units = value; Redraw();}
		}

		#region 3D variables

		/// <summary>
		/// tilt angle in 3D
		/// </summary>
		double m_3D_tilt_angle;
		
		/// <summary>
		/// 3D depth (meters when 1 month is taken as 1 pixel)
		/// </summary>
		double m_3D_depth;


		
		/// <summary>
		/// Top margin saved when entering Behind mode; the raised margin is computed from it, and
		/// it is restored when leaving that mode.
		/// </summary>
		int m_3D_backup_of_dummy_space_on_top;
		#endregion
		//variables

		double m_max_value;
		/// <summary>
		/// Full data range from RecountGraphMaxMin; ShowAllData copies it into the shown range, and
		/// the legend loops start from m_min_value.
		/// </summary>
		double m_min_value;

		bool m_show_bottom_legend;
		bool m_show_bottom_axis_name;
		string m_bottom_axis_name;

		bool m_show_left_legend ;
		bool m_show_left_axis_name;
		string m_left_axis_name;


		bool	m_show_values_grid;
		bool m_show_value_on_each_bar;
		bool m_show_blue_background_on_selected_bar;

		bool m_show_info_box;

		/// <summary>
		/// These setters repaint through Draw without raising OnBitmapRedrawn, so a host that
		/// repaints on the event sees the change only after a later Redraw.
		/// </summary>
		public bool ShowBottomLegend
		{
			get {return m_show_bottom_legend;}
			set {m_show_bottom_legend = value; Draw();}
		}
		public bool ShowBottomAxisName
		{
			get {return m_show_bottom_axis_name;}
			set {m_show_bottom_axis_name = value; Draw();}
		}
		public string BottomAxisName
		{
			get {return m_bottom_axis_name;}
			set {m_bottom_axis_name = value; Draw();}
		}

		public bool ShowLeftLegend
		{
			get {return m_show_left_legend;}
			set {m_show_left_legend = value; Draw();}
		}
		public bool ShowLeftAxisName
		{
			get {return m_show_left_axis_name;}
			set {m_show_left_axis_name = value; Draw();}
		}
		public string LeftAxisName
		{
			get {return m_left_axis_name;}
			set {m_left_axis_name = value; Draw();}
		}
		public bool ShowValuesGrid
		{
			get {return m_show_values_grid;}
			set {m_show_values_grid = value; Draw();}
		}
		public bool ShowValueOnEachBar
		{
			get {return m_show_value_on_each_bar;}
			set {m_show_value_on_each_bar = value; Draw();}
		}
		public bool ShowInfoBoxesOnSelectedBars
		{
			get {return m_show_info_box;}
			set {m_show_info_box = value; Draw();}
		}

		public bool ShowBlueBackgroundOnSelectedBar
		{
			get {return m_show_blue_background_on_selected_bar;}
			set {m_show_blue_background_on_selected_bar = value; Draw();}
		}

		
		public int MaxPossibleSubBarsCount
		{
			get {return m_max_possible_subbars_count;}
		}

		/// <summary>
		/// Rotation in degrees applied to the value boxes in DrawBarValueInfo; 30 by default.
		/// </summary>
		float m_angle;
		public float BarsLegendRotationAngle
		{ 
			get {return m_angle;}
			set {m_angle=value;Draw();}
		}

		BarsKindType m_bars_kind;
		/// <summary>
		/// Switching kinds changes both the top margin and how sub-values are laid out, so the
		/// setter adjusts the margin, asks each bar to recount its own max and min, and then calls
		/// ShowAllData to recompute the ranges, redraw and fire the event.
		/// </summary>
		public BarsKindType BarsKind
		{ 
			get {return m_bars_kind;}
			set 
			{
				// Entering Behind saves the current margin; RecountGraphMaxMin later sets the
				// raised margin from this saved value.
				if(value == BarsKindType.Behind)
				{
					m_3D_backup_of_dummy_space_on_top = m_dummy_space_on_top;
				}
				else
				{
					// Leaving Behind restores the saved margin and clears the backup; moving
					// between the other kinds only clears it.
					if(m_bars_kind == BarsKindType.Behind) // from behind to somewhere else
						m_dummy_space_on_top = m_3D_backup_of_dummy_space_on_top;
					m_3D_backup_of_dummy_space_on_top = 0;
				}
					m_bars_kind = value;
				// recount max min
				foreach(GraphValue gv in m_bar_value_list)
				{
					gv.RecountMaxMin();    
				}
				ShowAllData();
			}
		}

		double m_bars_default_duration; // for bars send without duration
		/// <summary>
		/// Non-positive values fall back to 1, so setting -3 stores 1.
		/// </summary>
		public double BarsDefaultDuration 
		{
			get {return m_bars_default_duration; }
			set 
			{
				if(value > 0)
					m_bars_default_duration = value;
				else
					m_bars_default_duration = 1;
			}
		}
		
		bool m_horizontal_orientation;
		/// <summary>
		/// Only rotates the pixels already in the bitmap by 90 degrees one way or the other;
		/// m_width and m_height keep their values, and a repeated value is ignored so the image is
		/// not turned twice.
		/// </summary>
		public bool HorizontalOrientation
		{
			get { return m_horizontal_orientation;}
			set 
			{	
				// flip image
				if(m_horizontal_orientation == value)
					return;
				m_horizontal_orientation = value;
				if(m_horizontal_orientation)
					m_internal_image.RotateFlip(RotateFlipType.Rotate90FlipNone);
				else
					m_internal_image.RotateFlip(RotateFlipType.Rotate270FlipNone);
			}
		}

		public double TiltAngleIn3D
		{
			get {return m_3D_tilt_angle;} 
			set {m_3D_tilt_angle = value;} 
		}
		public double Depth3D
		{
			get {return m_3D_depth;} 
			set {m_3D_depth = value;} 
		}

		bool m_3D_use_alpha;


		/// <summary>
		/// Sets every default; the bitmap is at least 1 by 1 even for a zero size, while the legend
		/// flag array takes the width as given.
		/// </summary>
		public BarGraph(int width, int heigth)
		{
			m_bar_value_list = new BarValuesStorage(this);
			m_function_value_list = new ArrayList();

			m_max_possible_subbars_count = 3;

			m_font = new Font("Arial", 10);

			m_units = "units undefined";

			

			m_width = width;
			m_height = heigth;

			m_bars_kind = BarsKindType.NextTo;
			m_bars_default_duration = 1;
			
			m_horizontal_orientation = true;

			m_max_value_offset = 0.1f;
			m_bars_offset = 4;
			m_bars_nextto_offset = 2;
			m_dummy_space_on_top = 10;
			m_dummy_space_on_bottom = 10;
			m_bar_info_arrow_lenght = 20;
			m_value_legend_offset = 20;

			m_ground_level = 0;
			   
			m_max_value = 100;
			m_min_value = 0;
			m_min_shown_value = m_min_value;
			m_max_shown_value = m_max_value;
			m_shown_value_difference = m_max_shown_value - m_min_shown_value;

			m_background = Color.White;
			m_background_brush = new System.Drawing.SolidBrush(m_background);

			m_3D_tilt_angle = Math.PI/2;
			m_3D_depth = 0.5;
			m_3D_backup_of_dummy_space_on_top = 0;

			m_3D_use_alpha = false;

			m_show_bottom_legend = true;
			m_show_left_legend = true;
			m_show_values_grid = true;
			m_show_value_on_each_bar = true ;
			m_show_info_box = true;
			m_show_bottom_axis_name = true;
			m_show_blue_background_on_selected_bar = true;
			
			m_bottom_axis_name = "x - axis";
			m_show_left_axis_name = true ;
			m_left_axis_name = "y - axis";

			m_x_legend_fit = new bool[width];

			m_internal_image = new Bitmap( (m_width > 0 ? m_width : 1),(m_height > 0 ? m_height : 1) );

			m_angle = 30;

			m_y_limits = new ArrayList();
			m_x_limits = new ArrayList();

			// Three fixed styles in red, green and blue tones: inactive ones have a light fill, a
			// dark outline and an 8 pt font; active ones have a darker fill, a black outline and a
			// 10 pt font.
			m_active_bar_drawing_properties = new BarDrawingProperties[m_max_possible_subbars_count];
			m_inactive_bar_drawing_properties = new BarDrawingProperties[m_max_possible_subbars_count];

			m_inactive_bar_drawing_properties[0] = new BarDrawingProperties(new SolidBrush(Color.LightCoral), Pens.DarkRed, new Font("Arial", 8), Color.Black);
			m_active_bar_drawing_properties[0] = new BarDrawingProperties(new SolidBrush(Color.IndianRed), Pens.Black, new Font("Arial", 10), Color.Black);

			m_inactive_bar_drawing_properties[1] = new BarDrawingProperties(new SolidBrush(Color.YellowGreen), Pens.DarkGreen, new Font("Arial", 8), Color.Black);
			m_active_bar_drawing_properties[1] = new BarDrawingProperties(new SolidBrush(Color.OliveDrab), Pens.Black, new Font("Arial", 10), Color.Black);

			m_inactive_bar_drawing_properties[2] = new BarDrawingProperties(new SolidBrush(Color.LightSteelBlue), Pens.DarkBlue, new Font("Arial", 8), Color.Black);
			m_active_bar_drawing_properties[2] = new BarDrawingProperties(new SolidBrush(Color.RoyalBlue), Pens.Black, new Font("Arial", 10), Color.Black);
		}
		/// <summary>
		/// Runs only when Dispose was not called, because Dispose(true) suppresses finalization.
		/// </summary>
		~BarGraph()
		{
			Dispose(false);
		}
		
		/// <summary>
		/// Releases the bitmap; only the explicit path suppresses the finalizer, so it does not run
		/// again.
		/// </summary>
		void Dispose(bool called)
		{
			m_internal_image.Dispose();
			if(called)
				System.GC.SuppressFinalize(this);
		}


		
		/// <summary>
		/// find out graph min max
		/// </summary>
		public void RecountGraphMaxMin()
		{
			m_max_value = m_ground_level;
			m_min_value = m_ground_level;

			m_max_sub_values_count = 0;

			foreach(GraphValue gv in m_function_value_list)
			{
				if(gv.MaxValue > m_max_value)
					m_max_value = gv.MaxValue;

				if(gv.MinValue < m_min_value)
					m_min_value = gv.MinValue;
			}

			foreach(GraphValue gv in m_bar_value_list)
			{
				if(gv.MaxValue > m_max_value)
					m_max_value = gv.MaxValue;

				if(gv.MinValue < m_min_value)
					m_min_value = gv.MinValue;

				m_max_sub_values_count = Math.Max(m_max_sub_values_count, gv.GetSubValuesCount());
			}

			// Behind mode needs extra room on top for the 3D faces, so the margin is recomputed
			// whenever the range is recounted.
			if(m_bars_kind == BarsKindType.Behind)
				RecountNewDummySpaceOnTopRisedBy3d();
		}

		/// <summary>
		/// find out graph begin and end
		/// </summary>
		public void RecountBeginEnd()
		{
			m_begin = double.MaxValue;
			m_end = double.MinValue;
			m_max_bar_duration = 0;

			foreach(GraphValue gv in m_bar_value_list)
			{
				if(gv.Begin < m_begin)
					m_begin = gv.Begin;

				if(gv.End > m_end)
					m_end = gv.End;
				m_max_bar_duration = Math.Max(m_max_bar_duration, gv.Duration);
			}

			foreach(GraphValue gv in m_function_value_list)
			{
				if(gv.Begin < m_begin)
					m_begin = gv.Begin;

				if(gv.End > m_end)
					m_end = gv.End;
			}
		}


		/// <summary>
		/// show all valid data on screen
		/// </summary>
		/// 
		public void ShowAllData()
		{
			// Begin and end are recounted before max and min because, in Behind mode,
			// RecountGraphMaxMin converts the longest duration to pixels through GraphDuration;
			// the rectangle width it uses comes from the previous Draw.
			RecountBeginEnd();
			RecountGraphMaxMin();

			// Discards any ShownMin or ShownMax set by the caller and shows the full range.
			m_max_shown_value = m_max_value;
			m_min_shown_value = m_min_value;
			m_shown_value_difference = m_max_shown_value - m_min_shown_value;

			Draw();

			// fire an event
			if(OnBitmapRedrawn != null)
				OnBitmapRedrawn(this);
		}

		void RecountNewDummySpaceOnTopRisedBy3d()
		{
			// With depth 0.5 and a longest bar 40 px wide, the margin becomes backup + 20. When
			// XValue2Pixels fails with -1, 0.5 × -1 truncates to 0 and the backup is used
			// unchanged.
			m_dummy_space_on_top = m_3D_backup_of_dummy_space_on_top + (int)(m_3D_depth * (float)XValue2Pixels(GetMaxBarDuration));
		}

		/// <summary>
		/// add new unsorted function - takes one pen as drawing utility
		/// </summary>
		public GraphFunctionValue AddFunctionValue(Pen p)
		{
			GraphFunctionValue g = new GraphFunctionValue(this, p);
			m_function_value_list.Add(g);
			return g;
		}
		

		/// <summary>
		/// Adds the point to the function, has it recount its value range, and widens the
		/// function's own Begin and End to cover begin + duration; the graph's begin and end are
		/// not recounted here.
		/// </summary>
		public GraphFunctionSubValue AddFunctionSubValue(GraphFunctionValue gv, double val, double begin, double duration)
		{
			GraphFunctionSubValue gsv = gv.AddFunctionSubValue(val, begin, duration);
			gv.RecountMaxMin();
			
			// update function max min
			if(gv.Begin > begin)
				gv.Begin = begin;
			if(gv.End < (begin + duration))
				gv.End = begin + duration;

			return gsv;
		}

		/// <summary>
		/// Adds to the function list and immediately recounts the graph's begin and end.
		/// </summary>
		private void AddFunctionValueIntoList(GraphBarValue gv)
		{
			m_function_value_list.Add(gv);
			RecountBeginEnd();
		}

		/// <summary>
		/// Only empties the list; the image keeps the old lines until the next Draw.
		/// </summary>
		public void ReleaseFunctionData()
		{
			if(m_function_value_list != null)
				m_function_value_list.Clear();
		}

		/// <summary>
		/// recount time value to pixels
		/// </summary>
		public float XValue2Pixels(double val)
		{
			if(m_bars_rect.Width > 0 && GraphDuration != 0)
				return (int)(m_bars_rect.Width/GraphDuration * val);
			else
				return -1;
		}
		/// <summary>
		/// recount pixels to time value
		/// </summary>
		public double Pixels2XValue(int pixel)
		{
			if(GraphDuration > 0 && m_bars_rect.Width != 0)
				return (double)(GraphDuration/m_bars_rect.Width * pixel);
			else
				return -1;
		}
		/// <summary>
		/// returns x coordinate on the screen (recounts value by transfer matrix)
		/// </summary>
		public float XValuePosition2Pixels(double val)
		{
			float ret = XValue2Pixels(val - GraphBegin);
			if(ret >= 0)
				return ret + m_bars_rect.Left;
			else
				return -1;
		}
		/// <summary>
		/// returns value time on the screen (recounts pixels by inv(transfer matrix))
		/// </summary>
		public double PixelsPosition2XValue(int pix)
		{
			double ret = Pixels2XValue(pix - m_bars_rect.Left);
			if(ret >= 0)
				return ret + m_begin;
			else
				return -1;
		}



		/// <summary>
		/// recount value to pixels
		/// </summary>
		public float YValue2Pixels(double val)
		{
			if(m_bars_rect.Height > 0 && m_shown_value_difference != 0)
				return (float)(m_bars_rect.Height/m_shown_value_difference * val);
			else
				return -1;
		}
		/// <summary>
		/// recount pixels to value
		/// </summary>
		public double Pixels2YValue(int pixel)
		{
			if(m_shown_value_difference > 0 && m_bars_rect.Height != 0)
				return (int) (m_shown_value_difference/m_bars_rect.Height * pixel);
			else
				return -1;
		}

		/// <summary>
		/// returns x coordinate on the screen (recounts value by transfer matrix)
		/// </summary>
		public float YValuePosition2Pixels(double val)
		{
			// Measures downward from the top of the shown range and adds the top margin, which
			// equals the rectangle's Y after layout: max 50, value 40 and 4 px per unit give 40 +
			// 10 = 50. There is no -1 check, so a failed scale yields the margin minus 1.
			float ret = YValue2Pixels(m_max_shown_value - val);
			return ret +  m_dummy_space_on_top;
		}
		/// <summary>
		/// returns value time on the screen (recounts pixels by inv(transfer matrix))
		/// </summary>
		public double PixelsPosition2YValue(int pix)
		{
			// Measures upward from the rectangle bottom and adds ShownMin; a failed or negative
			// result is returned as -1.
			double ret = Pixels2YValue(m_bars_rect.Bottom - pix);
			if(ret >= 0)
				return ret + ShownMin;
			else
				return -1;
		}

		/// <summary>
		/// find out step so, that there will always be same space between Y legend text items
		/// </summary>
		private double CountStepBetweenLegends()
		{
			double y_step_value_raw_begining = 0.0001;
			int y_type = 1;
			float offset;
			bool done = false;

			while(done == false)
			{
				offset = YValue2Pixels(y_step_value_raw_begining*y_type);

				// -1 from YValue2Pixels means no usable rectangle or range, so there is no step to
				// search for.
				if(offset < 0 || offset == int.MaxValue)
					return double.MaxValue;

				if(offset < SpacesBetweenValuesLegend)
				{
					switch(y_type)
					{
						case 1:	y_type = 2;					break;
						case 2:	y_type = 5;					break;
						case 5:	y_type = 1;		y_step_value_raw_begining *= 10;	break;
					}
				}
				else
				{
					done = true;
					break;
				}
			}
			return y_step_value_raw_begining*y_type;
		}

		/// <summary>
		/// returns rounded value (like 50.000001 --> 100)
		/// </summary>
		private double RoundValueAcordingToStep(double val, double step)
		{
			if(val%step == 0)
				return val;
			else
			if(val > 0)
				return (val - val%step + step);
			else
				return (val - val%step);
		}

		/// <summary>
		/// draws value under bar
		/// </summary>
		/// <param name="gv"></param>
		private void DrawBottonInfo(GraphBarValue gv,	Font used_font, Brush used_brush, bool with_background)
		{
			Graphics g = Graphics.FromImage(m_internal_image);

			float bar_width = GetBarWidth(gv);
			float bar_position = GetBarBeginPosition(gv);

			SizeF size = g.MeasureString(gv.Name, m_font);
			// Left is clamped to 0 and right to the last column, so the occupancy check never
			// indexes outside the flag array.
			int left = Math.Max(0, (int)(bar_position + (bar_width - size.Width)/2));
			int right = Math.Min(m_x_legend_fit.Length-1, (int)(left + size.Width));
			bool can_be_drawn = true;

			if(with_background)
				g.FillRectangle(Brushes.Green, left, m_bars_rect.Bottom + m_dummy_space_on_bottom, size.Width, size.Height);

			for(int i=left; i<=right; i++)
				if(m_x_legend_fit[i])
					can_be_drawn = false;


			if(can_be_drawn || with_background)
			{
				g.DrawString(gv.Name, m_font, used_brush, bar_position + (int)(bar_width - size.Width)/2, m_bars_rect.Bottom + m_dummy_space_on_bottom);
				for(int i=left; i<=right; i++)
					m_x_legend_fit[i]=true;
			}
			g.Dispose();
		}

		/// <summary>
		/// draw selected sub bar backgroung if any, draws nothing if nothing is selected
		/// </summary>
		/// <param name="gv"></param>
		private void DrawSelectionIfAny(GraphBarValue gv)
		{
			if(gv.IsSubBarSelected())
			{
				Graphics g = Graphics.FromImage(m_internal_image);
				float bar_width = GetBarWidth(gv);
				float bar_position = GetBarBeginPosition(gv);

				Rectangle select_rect = new Rectangle((int)bar_position-1, m_bars_rect.Top, (int)bar_width, m_bars_rect.Height);
				g.FillRectangle(	new SolidBrush(System.Drawing.Color.FromArgb(50, System.Drawing.Color.Blue)),	select_rect);
				g.Dispose();
			}
		}

		/// <summary>
		/// draw value box with value printed onto bar
		/// </summary>
		/// <param name="text"></param>
		private void DrawBarValueInfo(string text, Font used_font, Brush used_brush, float bar_position, 	float bar_width, double val, IDrawingPropertiesProvider draw_prop)
		{
			Graphics g = Graphics.FromImage(m_internal_image);
			Matrix transform_invert = new Matrix();
			Matrix transform = new Matrix();

			transform_invert.Rotate(-m_angle);
			transform.Rotate(m_angle);
			g.Transform = transform_invert;

			SizeF text_size = g.MeasureString(text, used_font);
			
			PointF info_box_pos = new PointF(bar_position + (bar_width - text_size.Width)/2, YValuePosition2Pixels(val)+ draw_prop.BarPen.Width - (val<0?text_size.Height:0));
			PointF[] points = new PointF[] { info_box_pos };
			transform.TransformPoints(points);

			g.FillRectangle(new SolidBrush(System.Drawing.Color.FromArgb(200, draw_prop.BarBrush.Color)), points[0].X, points[0].Y, text_size.Width, text_size.Height);
			g.DrawString(text, used_font, used_brush, points[0].X, points[0].Y);

			transform_invert.Reset();
			g.Dispose();
		}


		/// <summary>
		/// return: longest left legend
		/// </summary>
		private int GetLongestLeftLegendText(Graphics g)
		{
			float offset;
			double y_step = CountStepBetweenLegends();
			double y_value;

			if(y_step == 0)
				return 0;

			y_value = m_min_value - m_min_value%y_step;

			int longest = 0;

			while(y_value < ShownMax)
			{
				SizeF size = g.MeasureString(WriteYValue(y_value), m_font);
				offset = (int)size.Width;

				if(offset > longest)
					longest = (int)offset;
			
				y_value += y_step;
			}
			longest = Math.Max(longest, (int)g.MeasureString(m_units, m_font).Width);
			return longest;
		}

		/// <summary>
		/// draw Y legend and grid
		/// </summary>
		private void DrawLeftLegendAndGrid(Graphics g)
		{
			float y_offset;
			double y_step = CountStepBetweenLegends();

			if(y_step == 0)
				return;

	
			double y_value = RoundValueAcordingToStep(m_min_value, y_step);
			float y_coordinate;

			// When the rotated left axis name is shown, one text line's height is reserved for it
			// at the image's left edge; otherwise the labels start 2 px in.
			float left_offset = m_show_left_axis_name ? g.MeasureString("0123456789", m_font).Height : 2;

			
			using(Pen p = new Pen(Color.Gray))
			{
				p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;

				while(y_value < ShownMax)
				{
					y_coordinate = YValuePosition2Pixels(y_value);

					if(m_show_left_legend)
						g.DrawString(WriteYValue(y_value), m_font, Brushes.Black, left_offset , y_coordinate - g.MeasureString(y_value.ToString(), m_font).Height/2);

					if(m_show_values_grid)
						g.DrawLine(p, m_bars_rect.X, y_coordinate, Width, y_coordinate);

						y_value += y_step;
				}

				if(m_show_left_legend)
				{
					// The units text is drawn last over a patch of background, so any label that
					// reached the top-left corner is covered by it.
					g.FillRectangle(m_background_brush, left_offset , 2, g.MeasureString(m_units, m_font).Width, g.MeasureString(m_units, m_font).Height - 1);
					g.DrawString(m_units, m_font, Brushes.Black, left_offset , 2);
				}
			}

		}



		/// <summary>
		/// Y value legend text string - formating
		/// </summary>
		private string WriteYValue(double val)
		{
			// Two decimals in the current culture, so 5 is written as 5.00.
			return val.ToString("f02");
		}


		/// <summary>
		/// takes care about:	- m_max_value_offset
		///					- m_dummy_space_on_top
		///					- m_dummy_space_on_bottom
		///					left legend size
		///			 
		/// </summary>
		private void SolveBarsRectangleSize(Graphics g)
		{
			m_bars_rect.Y = m_dummy_space_on_top;
			m_bars_rect.X = 0;

			m_bars_rect.Height = Height - m_dummy_space_on_top - m_dummy_space_on_bottom;
			m_bars_rect.Width = Width;

			int num_height = (int)g.MeasureString("0123456789", m_font).Height;
			if(m_show_bottom_legend)
				m_bars_rect.Height -= num_height;

			int longest_left_text;
			if(m_show_left_legend)
			{
				longest_left_text = GetLongestLeftLegendText(g);
				m_bars_rect.X = longest_left_text + 2;
				m_bars_rect.Width = Width - m_bars_rect.X;
			}
			if(m_show_bottom_axis_name)
			{
				m_bars_rect.Height -= num_height;
			}

			if(m_show_left_axis_name)
			{
				m_bars_rect.X += num_height + 2;
				m_bars_rect.Width -= num_height + 2;
			}
		}


		/// <summary>
		/// draws basic parts of graph: (background, axis, crossing axis)
		/// </summary>
		private void DrawRegions(Graphics g)
		{
			g.FillRectangle(m_background_brush, 0,0, m_width, m_height );		   // draw background
			g.DrawRectangle(Pens.Black, 0,0, Width-1, Height-1);	               // inscribe rectangle
			using(Pen p = new Pen(Color.Black))
			{
				if(m_show_left_legend)
				{
					g.DrawLine(p, m_bars_rect.X, 0, m_bars_rect.X, Height);
				}

				if(m_show_bottom_legend)
				{
					g.DrawLine(p, m_bars_rect.X,  m_bars_rect.Bottom + m_dummy_space_on_bottom, Width, m_bars_rect.Bottom + m_dummy_space_on_bottom);
				}
			}


		}

		/// <summary>
		/// draws axis legend
		/// </summary>
		private void DrawAxisNames(Graphics g)
		{
			SizeF mess = new SizeF(0,0);
			if(m_show_bottom_axis_name)
			{
				mess = g.MeasureString(m_bottom_axis_name, m_font);
				g.DrawString(m_bottom_axis_name, m_font, Brushes.Black, m_bars_rect.Left + (m_bars_rect.Width - mess.Width)/2, Height - mess.Height - 1);
			}
			
			if(m_show_left_axis_name)
			{
				mess = g.MeasureString(m_left_axis_name, m_font);

				Matrix m = new Matrix();
				m.Rotate(270);
				g.Transform = m;
				g.DrawString(m_left_axis_name, m_font, Brushes.Black, -( (m_bars_rect.Height + mess.Width)/2), 1);
				m.Rotate(-270);
				g.Transform = m;
			}
		}

		/// <summary>
		/// fill m_x_legend_fit only once for more time
		/// </summary>
		private void InicializeLegendFitArray()
		{
			for(int i=0; i<m_x_legend_fit.Length; i++)
				m_x_legend_fit[i] = i<(int)m_bars_rect.Left || i>(int)m_bars_rect.Right? true: false;
		}

		/// <summary>
		/// The slot width minus the bar gap, floored at 0: a duration of 1 in a 400 px rectangle
		/// showing a span of 20 is 20 px, giving 16. A failed x scale (-1) also ends as 0, and a
		/// null bar gives -1.
		/// </summary>
		public float GetBarWidth(GraphBarValue gv)
		{
			if(gv == null)
				return -1;
			float bar_width = (XValue2Pixels(gv.Duration) - m_bars_offset);
			return bar_width>0?bar_width: 0;
		}

		/// <summary>
		/// Truncated slot start plus half the gap: a slot starting at 110 with gap 4 gives 112.
		/// </summary>
		public float GetBarBeginPosition(GraphBarValue gv)
		{
			if(gv == null)
				return -1;
			return (int)XValuePosition2Pixels(gv.Begin) + m_bars_offset/2;
		}

		/// <summary>
		/// Splits the bar width evenly and removes the sub-bar gap: 16 px over 2 sub-values with
		/// gap 2 gives 6.
		/// </summary>
		public float GetSubBarWidth(GraphBarValue gv)
		{
			if(gv == null)
				return -1;
			return GetBarWidth(gv)/gv.GetSubValuesCount()-(m_bars_nextto_offset);
		}

		/// <summary>
		/// In Simple and Above every sub-bar shares the bar's start; in NextTo and Behind sub-bar i
		/// moves right by i × (truncated sub-bar width + gap), so index 1 of the bar above starts
		/// at 112 + 8 = 120.
		/// </summary>
		public float GetSubBarBeginPosition(GraphBarSubValue gv)
		{
			if(gv == null)
				return -1;
			switch(m_bars_kind)
			{
				case(BarsKindType.Simple):
				case(BarsKindType.Above):
					return GetBarBeginPosition(gv.ParentGraphValue as GraphBarValue);
				case(BarsKindType.NextTo):
				case(BarsKindType.Behind):
					return GetBarBeginPosition(gv.ParentGraphValue as GraphBarValue) + ((int)GetSubBarWidth(gv.ParentGraphValue as GraphBarValue) + m_bars_nextto_offset) * gv.SubValueIndex;
			}
			return -1;
		}

		/// <summary>
		/// Y of the point the info arrow starts from: the bar's maximum in Simple, the stacked
		/// AbovePosition in Above, and the sub-value itself in NextTo and Behind.
		/// </summary>
		public float GetSubBarTopPosition(GraphBarSubValue gv)
		{
			if(gv == null)
				return -1;
			switch(m_bars_kind)
			{
				case(BarsKindType.Simple):
					return YValuePosition2Pixels(gv.ParentGraphValue.MaxValue);

        
				case(BarsKindType.Above):
					return YValuePosition2Pixels(gv.AbovePosition);
					         
				case(BarsKindType.NextTo):
				case(BarsKindType.Behind):
					return YValuePosition2Pixels(gv.SubValue);
				          
			}
			return -1;
		}

		/// <summary>
		/// The selection background goes first so the bar covers it; the bottom name goes last and
		/// is forced, with a green background, when one of the bar's sub-bars is selected.
		/// </summary>
		private void DrawBar(GraphBarValue gv, BarsKindType kind)
		{
			float bar_width = GetBarWidth(gv);
			float bar_position = GetBarBeginPosition(gv);

			if(m_show_blue_background_on_selected_bar)
				DrawSelectionIfAny(gv);

			switch(kind)
			{
				case(BarsKindType.Simple):		DrawSimpleBar(gv);											break;
				case(BarsKindType.NextTo):		DrawNextToBar(gv);											break;
				case(BarsKindType.Above):		DrawAboveBar(gv);											break;
				case(BarsKindType.Behind):		DrawBehindBar(gv);											break;
			}

			if(m_show_bottom_legend)
				DrawBottonInfo(gv, m_font, Brushes.Black, gv.IsSubBarSelected());
		}

		/// <summary>
		/// draw 3D bar rectangle - bars kind BarsKindType.Behind
		/// </summary>
		private void Draw3DBarRectangle(double val, IDrawingPropertiesProvider draw_prop, int index, double bar_position, double bar_width, double x_shift, double y_shift)
		{
			float height = YValue2Pixels(Math.Abs(val));
			float bar_y = val>0?YValuePosition2Pixels(val):YValuePosition2Pixels(0)+1;

			bar_y -= (int)(index * y_shift);
			bar_position += (int)(index * x_shift);
			Graphics g = Graphics.FromImage(m_internal_image);

			Point[] p = new Point[6];
			p[0] = new Point((int)bar_position							, (int)bar_y);
			p[1] = new Point((int)bar_position + (int)x_shift			, (int)bar_y - (int)y_shift);
			p[2] = new Point((int)bar_position + (int)x_shift + (int)bar_width, (int)bar_y - (int)y_shift);
			p[3] = new Point((int)bar_position + (int)x_shift + (int)bar_width, (int)bar_y - (int)y_shift + (int)height);
			p[4] = new Point((int)bar_position + (int)bar_width			, (int)bar_y + (int)height);
			p[5] = new Point((int)bar_position							, (int)bar_y + (int)height);

			Point p_beh = new Point((int)bar_position + (int)bar_width, (int)bar_y);

			Color draw_filler = draw_prop.BarBrush.Color;
			Color draw_border = draw_prop.BarPen.Color;

			// The style objects are shared by every bar, so an alpha raised by level (127 + index
			// × 128 / max count, giving 191 for index 1 of 2) is written into them only for this
			// draw and restored afterwards.
			if(draw_prop.BarBrush.GetType() == typeof(SolidBrush) && m_3D_use_alpha)
			{
				Color new_color_for_alpha = draw_prop.BarBrush.Color;
				new_color_for_alpha = Color.FromArgb(127 + index*(128/m_max_sub_values_count),new_color_for_alpha);
				draw_prop.BarBrush.Color = new_color_for_alpha;
				new_color_for_alpha = draw_prop.BarPen.Color;
				new_color_for_alpha = Color.FromArgb(127 + index*(128/m_max_sub_values_count),new_color_for_alpha);
				draw_prop.BarPen.Color = new_color_for_alpha;
			}

			g.FillPolygon(draw_prop.BarBrush, p);
			g.DrawPolygon(draw_prop.BarPen, p);

			g.DrawLine(draw_prop.BarPen, p_beh, new Point((int)bar_position, (int)bar_y));
			g.DrawLine(draw_prop.BarPen, p_beh, new Point((int)bar_position + (int)bar_width + (int)x_shift, (int)bar_y - (int)y_shift));
			g.DrawLine(draw_prop.BarPen, p_beh, new Point((int)bar_position + (int)bar_width, (int)bar_y + (int)height));

			if(draw_prop.BarBrush.GetType() == typeof(SolidBrush) && m_3D_use_alpha)
			{
				draw_prop.BarBrush.Color = draw_filler;
				draw_prop.BarPen.Color = draw_border;
			}
			g.Dispose();
		}

		/// <summary>
		/// draws rectangle starting from m_ground level [0%] with val2show height using drawing style
		/// </summary>
		private void DrawBarRectangle(double val2show, double max, double min, IDrawingPropertiesProvider draw_prop,float bar_position, float bar_width)
		{
			Graphics g = Graphics.FromImage(m_internal_image);
			float bar_y = YValuePosition2Pixels(max);
			float height = YValue2Pixels(max-min);

			double abs_max = Math.Abs(max);
			double abs_min = Math.Abs(min);

			g.FillRectangle(draw_prop.BarBrush, bar_position, bar_y, bar_width, height);
			g.DrawRectangle(draw_prop.BarPen, bar_position, bar_y, bar_width, height);
			g.Dispose();
		}

		/// <summary>
		/// Does nothing unless values on bars are shown; the box is anchored at whichever end is
		/// farther from zero, so positive bars are labelled at their top and negative ones at their
		/// bottom, while the text is val2show with two decimals.
		/// </summary>
		private void DrawSubBarInfoBox(double val2show, string info_text, double max, double min, IDrawingPropertiesProvider draw_prop,float bar_position, float bar_width)
		{
			if(m_show_value_on_each_bar)
			{
				double chosen_val = Math.Abs(max)>Math.Abs(min) ? max : min;
				string s = val2show.ToString("f02");
				DrawBarValueInfo(s, draw_prop.BarFont, new SolidBrush(draw_prop.BarFontColor), bar_position, bar_width, chosen_val, draw_prop);
			}
		}

		/// <summary>
		/// One rectangle from the bar's MinValue to its MaxValue in the first sub-value's style,
		/// labelled with SimpleValue; nothing is drawn if the first sub-value is not a bar
		/// sub-value.
		/// </summary>
		private void DrawSimpleBar(GraphBarValue gv)
		{
			GraphBarSubValue gbv = gv.GetSubValue(0) as GraphBarSubValue;
			if(gbv != null)
			{
				DrawBarRectangle(gv.SimpleValue,
					gv.MaxValue,
					gv.MinValue,
					(gv.GetSubValue(0) as GraphBarSubValue).DrawingStyle,
					GetBarBeginPosition(gv),
					GetBarWidth(gv));

				DrawSubBarInfoBox(gv.SimpleValue, "",
					gv.MaxValue,
					gv.MinValue,
					(gv.GetSubValue(0) as GraphBarSubValue).DrawingStyle,
					GetBarBeginPosition(gv), 
					GetBarWidth(gv));
			}
		}


		/// <summary>
		/// Each sub-bar is drawn by DrawSubBar, which places it from m_bars_kind.
		/// </summary>
		private void DrawNextToBar(GraphBarValue gv)
		{
			for(int i = 0; i<gv.GetSubValuesCount(); i++)
			{
				GraphBarSubValue gsv = gv.GetSubValue(i) as GraphBarSubValue;
				DrawSubBar(gsv); 
			}
		}

		/// <summary>
		/// Shift per level is depth × width / count, and the vertical shift is sin(tilt) times
		/// that, equal at the default tilt of π/2. The front width shrinks by the total shift:
		/// width 60, 3 sub-values and depth 0.5 give shifts of 10 and a front of 30. Levels are
		/// drawn from the last index down, so index 0 is painted last and sits in front.
		/// </summary>
		private void DrawBehindBar(GraphBarValue gv)
		{
			double bar_position = GetBarBeginPosition(gv);
			double bar_width =  GetBarWidth(gv);
			double x_r_shift = m_3D_depth * bar_width / gv.GetSubValuesCount();
			double y_r_shift = Math.Sin(m_3D_tilt_angle) * x_r_shift;

			// A bar is not drawn at all when the shifts of all sub-values would be wider than the
			// whole bar. The 3D faces would leave no front face.
			if(x_r_shift * gv.GetSubValuesCount() > bar_width)
				return;
			bar_width -= gv.GetSubValuesCount() * x_r_shift;

			for(int i=gv.GetSubValuesCount()-1; i>=0; i--)
				Draw3DBarRectangle((gv.GetSubValue(i) as GraphBarSubValue).SubValue, (gv.GetSubValue(i) as GraphBarSubValue).DrawingStyle, i,bar_position, bar_width, x_r_shift, y_r_shift);
		}
	
		/// <summary>
		/// Same loop as DrawNextToBar; the stacking happens in DrawSubBar's Above branch.
		/// </summary>
		private void DrawAboveBar(GraphBarValue gv)
		{
			for(int i = 0; i<gv.GetSubValuesCount(); i++)
			{
				GraphBarSubValue gsv = gv.GetSubValue(i) as GraphBarSubValue;
				DrawSubBar(gsv); 
			}
		}

		/// <summary>
		/// Branches on m_bars_kind, not on the kind passed to DrawBar, and has no Behind case, so
		/// it draws nothing in that mode.
		/// </summary>
		public void DrawSubBar(GraphBarSubValue gsv)
		{
			if(gsv == null)
				return;
			int width = (int)GetSubBarWidth(gsv.ParentGraphValue as GraphBarValue);
			double val = gsv.SubValue;

			switch(m_bars_kind)
			{
				case(BarsKindType.Simple):
					DrawSimpleBar(gsv.ParentGraphValue as GraphBarValue);
					return;

				case(BarsKindType.NextTo):

					// The rectangle always runs from the higher to the lower of the value and
					// Zero, so negative sub-bars hang down from the baseline.
					if(val > Zero)
					{
						DrawBarRectangle(val, val, Zero, gsv.DrawingStyle, GetSubBarBeginPosition(gsv), width);
						DrawSubBarInfoBox(val, gsv.Name, val, Zero, gsv.DrawingStyle, GetSubBarBeginPosition(gsv), width);
					}
					else
					{
						DrawBarRectangle(val, Zero, val, gsv.DrawingStyle, GetSubBarBeginPosition(gsv), width);
						DrawSubBarInfoBox(val, gsv.Name, Zero, val, gsv.DrawingStyle, GetSubBarBeginPosition(gsv), width);
					}
					return;
				case(BarsKindType.Above):
					double positive_begin = Zero;
					double negative_begin = Zero;
					double sub_val;

					GraphBarSubValue real_gsv;
					GraphBarValue parent = gsv.ParentGraphValue as GraphBarValue;
					// Walks the siblings in order, keeping separate running totals for positive
					// and negative values, until it reaches this sub-value and stacks it on its
					// sign's total: for 3, -2 and 4 the third spans 3 to 7 and the second spans 0
					// to -2.
					for(int i=0; i<gsv.ParentGraphValue.GetSubValuesCount(); i++)
					{
						real_gsv = parent.GetSubValue(i) as GraphBarSubValue;
						sub_val = real_gsv.SubValue;

						if(real_gsv == gsv)	// this one will te drawn
						{
							if(sub_val >= 0)
								DrawBarRectangle(sub_val,	positive_begin + sub_val,	positive_begin, real_gsv.DrawingStyle, GetBarBeginPosition(parent), GetBarWidth(parent));
							else
								DrawBarRectangle(sub_val,	negative_begin, negative_begin + sub_val, real_gsv.DrawingStyle, GetBarBeginPosition(parent), GetBarWidth(parent));
							return;
						}

						if(sub_val >= 0)
							positive_begin += sub_val;
						else
							negative_begin += sub_val;
					}
					break;
			}
		}

		
		/// <summary>
		/// draws unsorted function - in GraphFunctionValue.DrawingPen pen style
		/// </summary>
		/// <param name="gv"></param>
		public void DrawFunction(GraphFunctionValue gv)
		{
			Graphics g = Graphics.FromImage(m_internal_image);

			for(int i=0; i<gv.GetSubValuesCount(); i++)
			{
				GraphFunctionSubValue gsv = gv.GetSubValue(i) as GraphFunctionSubValue;
				float x1 = XValuePosition2Pixels(gsv.SubValueBegin);
				float y1 = YValuePosition2Pixels(gsv.SubValue);
				float x2 = XValuePosition2Pixels(gsv.SubValueEnd);

				float y2;
				if(gsv.IsLast())
					y2 = y1;
				else
					y2 = YValuePosition2Pixels((gv.GetSubValue(gsv.SubValueIndex + 1) as GraphFunctionSubValue).SubValue);

				g.DrawLine(gv.DrawingPen, x1, y1, x2, y2);
			}
			g.Dispose();
		}

		/// <summary>
		/// show lenght - hstance between two points
		/// </summary>
		public double GetDistanceFromPiont2Bar(GraphBarValue gv, int x)
		{
			double dist_x = PixelsPosition2XValue(x);

			double distance = Math.Abs(dist_x - (gv.Begin + (double) gv.Duration/2));
			return distance;
		}
		/// <summary>
		/// returns one point from pixel position p (x,y)
		/// </summary>
		public GraphBarValue MousePosition2BarValue(int x, int y)
		{
			double actual_dist;
			double min_dist = double.MaxValue;
			GraphBarValue ret = null;

			foreach(GraphBarValue gv in m_bar_value_list)
			{
				actual_dist = GetDistanceFromPiont2Bar(gv, x);
				if(actual_dist < min_dist)
				{
					min_dist = actual_dist;
					ret = gv;
				}
			}
			return ret;
		}

		/// <summary>
		/// Finds the slot by dividing the distance from a point a quarter gap left of the bar start
		/// by the sub-bar pitch, truncated: start 112 and gap 4 give 111, so x 125 yields 14 / 8 =
		/// 1.75, that is index 1.
		/// </summary>
		private GraphBarSubValue MousePosition2BarSubValueNextTo(GraphBarValue gv, int x, int y)
		{
			int index = (int)((x - (GetBarBeginPosition(gv) - m_bars_offset/4))/(GetSubBarWidth(gv) + m_bars_nextto_offset));
			return gv.GetSubValue(index) as GraphBarSubValue;
		}

		/// <summary>
		/// Rebuilds the stacks in pixels from the zero line: positive segments climb, negative ones
		/// descend. A sub-value is recorded when its base lies on the cursor's side, and later
		/// matches overwrite earlier ones, so the result is the last such sub-value in order;
		/// values equal to Zero are skipped.
		/// </summary>
		private GraphBarSubValue MousePosition2BarSubValueAbove(GraphBarValue gv, int x, int y)
		{
			float positive_bar_y = YValuePosition2Pixels(Zero);
			float negative_bar_y = YValuePosition2Pixels(Zero);

			double val = PixelsPosition2YValue(y);
			GraphBarSubValue real_gsv;
			GraphBarSubValue met_gsv = null;
			for(int i=0; i<gv.GetSubValuesCount(); i++)
			{
				real_gsv = gv.GetSubValue(i) as GraphBarSubValue;
				if(real_gsv.SubValue > Zero)
				{
					if(positive_bar_y > y)
						met_gsv = real_gsv;

					positive_bar_y -= YValue2Pixels(real_gsv.SubValue);
				}

				if(real_gsv.SubValue < Zero)
				{
					if(negative_bar_y < y)
						met_gsv = real_gsv;

					negative_bar_y -= YValue2Pixels(real_gsv.SubValue);
				}
			}
			return met_gsv;
		}
		/// <summary>
		/// return from pixel position
		/// </summary>
		public GraphBarSubValue MousePosition2BarSubValue(int x, int y)
		{
			GraphBarValue gv = MousePosition2BarValue(x, y); 
			if(gv == null)
				return null;

			switch(m_bars_kind)
			{
				case(BarsKindType.Simple):	return gv.GetSubValue(0) as GraphBarSubValue;
				case(BarsKindType.Above):	return MousePosition2BarSubValueAbove(gv,x,y);
				case(BarsKindType.NextTo):	return MousePosition2BarSubValueNextTo(gv,x,y);
				case(BarsKindType.Behind):	return null;
			}
			return null;
		}


		#region Events
		/// <summary>
		/// A hit clears the selection and marks the hit sub-bar active; a miss keeps the previous
		/// selection. Both paths repaint and fire OnBitmapRedrawn, and the hit, or null, is
		/// returned.
		/// </summary>
		public GraphBarSubValue MouseMoveEvent(int x, int y)
		{
			GraphBarSubValue gsv = MousePosition2BarSubValue(x, y);
			if(gsv != null)
			{
				this.DataBuffer.ResetSelection();
				gsv.IsActive = true;
				this.Draw();
				if(this.OnBitmapRedrawn != null)
					this.OnBitmapRedrawn(this);
			}
			else
			{
				this.Draw();
				if(this.OnBitmapRedrawn != null)
					this.OnBitmapRedrawn(this);
			}

			return gsv;
		}

		public void DrawActualValueInfo(Graphics gr,int x, int y, bool hide_old_info, bool show_new_info)
		{
		}

		#endregion
		#region Limits
		/// <summary>
		/// Lists of NamedLimit; the Y list is drawn as horizontal lines and the X list as vertical
		/// lines.
		/// </summary>
		ArrayList	m_y_limits;
		ArrayList	m_x_limits;

		/// <summary>
		/// Each Y limit is drawn across the bars rectangle with its text just above the line; each
		/// X limit spans the rectangle height with its text written vertically to the right of the
		/// line.
		/// </summary>
		private void DrawValueLimits(Graphics g)
		{
			// y
			if(m_y_limits != null)
				foreach(NamedLimit Y in m_y_limits)
				{
					float pos = YValuePosition2Pixels(Y.Value);
					g.DrawLine(Pens.Black, (float)m_bars_rect.Left, pos, (float)m_bars_rect.Right, pos);
					
					string text = Y.ToString();
					using(Font f = new Font("Arial", 10))
					{
						SizeF size = g.MeasureString(text, f);
						g.DrawString(text, f, Brushes.Black, (float)m_bars_rect.Left + 2, pos - size.Height - 1);
					}
				}

			if(m_x_limits != null)
			{
				StringFormat sf = new StringFormat();
				sf.FormatFlags = sf.FormatFlags | StringFormatFlags.DirectionVertical;
				foreach(NamedLimit X in m_x_limits)
				{
					float pos = XValuePosition2Pixels(X.Value);
					g.DrawLine(Pens.Black, pos, (float)m_bars_rect.Top, pos, (float)m_bars_rect.Bottom);
					
					string text = X.ToString();
					using(Font f = new Font("Arial", 10))
					{
						g.DrawString(text, f, Brushes.Black, pos+1, (float)m_bars_rect.Top + 2, sf);
					}
				}
			}

		}
		#endregion

		/// <summary>
		/// Draws onto the caller's Graphics rather than the bitmap; nothing is drawn when the point
		/// hits no sub-bar.
		/// </summary>
		public void DrawActualSubBarInfo(Graphics gr, int x, int y)
		{
			GraphBarSubValue gsv = MousePosition2BarSubValue(x,y);
			DrawActualSubBarInfo(gr, gsv);
		}

		/// <summary>
		/// The arrow starts at the sub-bar top, centred on the whole bar in Simple and Above or on
		/// the sub-bar in NextTo and Behind. It is drawn before the box so the box covers its end,
		/// and the text is "name: " plus the value with two decimals, or the value alone when the
		/// name is empty.
		/// </summary>
		private void DrawActualSubBarInfo(Graphics gr, GraphBarSubValue gsv)
		{
			if(gsv == null)
				return;
			int y = ((int)GetSubBarTopPosition(gsv));
			int x = 0;

			switch(m_bars_kind)
			{
				case(BarsKindType.Simple):
				case(BarsKindType.Above):
					x = (int)GetBarBeginPosition(gsv.ParentGraphValue as GraphBarValue) + (int)GetBarWidth(gsv.ParentGraphValue as GraphBarValue)/2;
					break;
				case(BarsKindType.NextTo):
				case(BarsKindType.Behind):
					x = (int)GetSubBarBeginPosition(gsv) + (int)GetSubBarWidth(gsv.ParentGraphValue as GraphBarValue)/2;
					break;
			}

			string text = "";

			if(gsv.Name != "")
				text = gsv.Name + ": ";
			text += gsv.SubValue.ToString("f02");


			SizeF text_size = gr.MeasureString(text, m_font);
			Point text_pos = SolveInfoBoxPlacement(text_size, x, y);

			DrawActualSubBarInfo_DrawArrow(gr, x, y, text_pos.X + (int)(text_size.Width/2), text_pos.Y + (int)(text_size.Height/2) );
			DrawTextBox(text, gr, text_pos.X, text_pos.Y);
		}

		/// <summary>
		/// solves offset, if it is in upper right, upper left, ...
		/// </summary>
		private Point SolveInfoBoxPlacement(SizeF text_size, int left, int top)
		{
			Point ret = new Point(left, top);
			if(left + m_bar_info_arrow_lenght + text_size.Width < m_bars_rect.Right)
				ret.X += m_bar_info_arrow_lenght;
			else
				ret.X -= m_bar_info_arrow_lenght + (int)text_size.Width;

			if(top - m_bar_info_arrow_lenght - text_size.Height > m_bars_rect.Top)
				ret.Y -= m_bar_info_arrow_lenght + (int)text_size.Height;
			else
				ret.Y += m_bar_info_arrow_lenght ;
			return ret;
		}

		/// <summary>
		/// draw value in yellow box
		/// </summary>
		private void DrawTextBox(string text, Graphics gr, int left, int top)
		{
			System.Drawing.Size size = gr.MeasureString(text, m_font).ToSize();
			SolidBrush back = new SolidBrush(System.Drawing.Color.LightYellow);
			gr.FillRectangle(back, left, top, size.Width, size.Height);
			gr.DrawRectangle(Pens.DarkRed, left, top, size.Width-1, size.Height-1);
			gr.DrawString(text, m_font, Brushes.Black, left + 1, top + 1);
		}

		/// <summary>
		/// draws black line
		/// </summary>
		private void DrawActualSubBarInfo_DrawArrow(Graphics gr, int b_x, int b_y, int e_x, int e_y)
		{
			using(Pen p = new Pen(System.Drawing.Color.Black,1))
			{
				gr.DrawLine(p, b_x, b_y, e_x, e_y);
			}
		}

		

		/// <summary>
		/// display no data on screen
		/// </summary>
		private void DrawNoData(Graphics g)
		{
			g.FillRectangle(new SolidBrush(m_background), 0,0, m_width, m_height );		// draw background
			g.DrawRectangle(Pens.Black, 0,0, Width-1, Height-1);					// inscribe rectangle
			using(Font f = new Font("Arial", 10))
			{
				string txt = " there are no data to show";
				SizeF size = g.MeasureString(txt, f);
				RectangleF r = new RectangleF((m_bars_rect.Left + m_bars_rect.Width)/2 - size.Width/2, (m_bars_rect.Top + m_bars_rect.Height)/2 - size.Height/2, size.Width, size.Height);
				g.FillRectangle(Brushes.WhiteSmoke, r);
				g.DrawRectangle(Pens.DarkRed, System.Drawing.Rectangle.Round(r));
				g.DrawString(txt, f, Brushes.Black, r);
			}
		}

		/// <summary>
		/// cares about whole graph drawing
		/// </summary>
		public void Draw()
		{
			Graphics g = Graphics.FromImage(m_internal_image);
			SolveBarsRectangleSize(g);
			if(	m_bar_value_list == null || m_bar_value_list.Count == 0)
				if(m_function_value_list == null || m_function_value_list.Count == 0)
				{
					DrawNoData(g);
					g.Dispose();
					return;
				}


			DrawRegions(g);
			DrawLeftLegendAndGrid(g);
			DrawAxisNames(g);

			InicializeLegendFitArray();
			foreach(GraphBarValue gv in m_bar_value_list)
				DrawBar(gv, m_bars_kind);

			foreach(GraphFunctionValue function_value in m_function_value_list)
				DrawFunction(function_value);

			DrawValueLimits(g);

			if(m_show_info_box)
				foreach(GraphBarSubValue gbsv in this.DataBuffer.GetSelectedSubBars())
					using(Graphics info_g = Graphics.FromImage(m_internal_image))
						DrawActualSubBarInfo(info_g, gbsv);
			g.Dispose();
		}

		/// <summary>
		/// repaint image and fire event
		/// </summary>
		public void Redraw()
		{
			Draw();
			// event
			if(OnBitmapRedrawn != null)
				OnBitmapRedrawn(this);
		}

		/// <summary>
		/// pad or cut graph depending on new size
		/// </summary>
		public void Resize(int new_width, int new_height)
		{
			if(new_width <= 0)
				new_width = 1;
			if(new_height <= 0)
				new_height = 1;

			m_width = new_width;
			m_height = new_height;

			m_internal_image.Dispose();

			m_internal_image = new Bitmap(Width, Height);
			m_x_legend_fit = new bool[new_width];


			Draw();

			// event
			if(OnBitmapRedrawn != null)
				OnBitmapRedrawn(this);
		}


		
		/// <summary>
		/// Only sets the bar and sub-bar gaps, leaving them unchanged for any other style value,
		/// and does not repaint.
		/// </summary>
		public void SetPredefinedStyle(BarGraphPredefinedStyle style)
		{
			switch(style)
			{
				case BarGraphPredefinedStyle.Normal:
				{
					m_bars_offset = 10;
					m_bars_nextto_offset = 3;
					break;
				}
				case BarGraphPredefinedStyle.Months_12:
				{
					m_bars_offset = 12;
					m_bars_nextto_offset = 4;
					break;
				}
				case BarGraphPredefinedStyle.Days_30:
				{
					m_bars_offset = 4;
					m_bars_nextto_offset = 1;
					break;
				}
				case BarGraphPredefinedStyle.Days_7:
				{
					m_bars_offset = 20;
					m_bars_nextto_offset = 5;
					break;
				}
				case BarGraphPredefinedStyle.Hours_24:
				{
					m_bars_offset = 5;
					m_bars_nextto_offset = 2;
					break;
				}
				case BarGraphPredefinedStyle.HourQuaters_4:
				{
					m_bars_offset = 30;
					m_bars_nextto_offset = 10;
					break;
				}
			}
		}

		/// <summary>
		/// Returns the shared style object, or null outside 0 to 2, so changes to it affect every
		/// sub-bar with that index.
		/// </summary>
		public BarDrawingProperties GetDrawingProperties(int index, bool active)
		{
			if(index < 0 || index >= m_max_possible_subbars_count)
				return null;

			if(!active)
				return m_inactive_bar_drawing_properties[index];
			else
				return m_active_bar_drawing_properties[index];
		}


		/// <summary>
		/// Changes the shared brush colour in place without repainting; an index outside 0 to 2 or
		/// an empty slot is ignored.
		/// </summary>
		public void SetBarFillColor(int index, bool active, Color col)
		{
			if(index < 0 || index >= m_max_possible_subbars_count)
				return;
		
			BarDrawingProperties[] props = active ? m_active_bar_drawing_properties : m_inactive_bar_drawing_properties;
			if(props[index] != null)
				props[index].BarBrush.Color = col;
		}

		/// <summary>
		/// Releases the bitmap and stops the finalizer from running.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		}
	}
}
