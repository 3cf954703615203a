/*
 * Plots runtime variables on a touchscreen, either as a rolling time graph or as a chart of the
 * current quarter-hour, drawn inline or inside a dialog opened from a button. LoadFromXML reads
 * the settings and the plotted values, turns each variable name into the name returned by
 * GetVariableSVC, and returns those names to the caller. After a GraphComponent is assigned
 * through GraphComp, InitGraphLines builds one graph line per value and links it to the value by
 * GUID. Refresh then samples the variables into those lines, trims or clears old points, moves the
 * axes and redraws. Refresh can write the line buffers to an XML file at a throttled rate, and
 * LoadValuesFromBuffer reads them back.
 */
namespace RALROVO.AlvoTix.Touchscreen
{
	using System;
	using System.Collections;
	using System.IO;
	using System.Windows.Forms;
	using System.Xml;
	using System.Drawing;

	using RALROVO.JalmeDor.SCADA;
	using RALROVO.JalmeDor.SCADA.Runtime.Shared;
	using RALROVO.AlvoTix.DataAccess;
	using RALROVO.AlvoTix.DataAccess.RemoteAccess;
	using RALROVO.Graphs.Implementation.Base;
	using RALROVO.Graphs.Implementation.TimeGraph;
	 
	 
	 
	using RALROVO.AlvoTix.GeneralRuntimeAccessor;

	/// <summary>
	/// Gadget that owns its configuration, its list of TouchGraphValue entries and the per-mode
	/// runtime state; all drawing goes through the assigned GraphComponent.
	/// </summary>
	public class GraphGadget : Gadget
	{
		/// <summary>
		/// Decides where the graph shows: Refresh redraws a Graph kind on every visible refresh,
		/// but redraws a Button kind only while graph_button_Click has its dialog open. A Kind
		/// attribute equal to "Graph" gives Graph, and any other text gives Button.
		/// </summary>
		public enum GraphGadgetKind
		{
			Graph,
			Button
		}

		/// <summary>
		/// Selects the branch that Refresh runs; StringToGraphType maps any unrecognised text to
		/// TimeGraph.
		/// </summary>
		public enum GraphGadgetType
		{
			TimeGraph,
			QuarterHourMax
		}

		/// <summary>
		/// Names given to the two helper lines of the quarter-hour chart, so that a saved buffer
		/// file can match them by name when it is loaded back.
		/// </summary>
		private const string IDEAL_ESTIMATED_LINE		= "#estimated_ideal#";
		private const string MAX_ESTIMATED_LINE			= "#estimated_max#";

		//***************** Fields *********************
		private ArrayList m_values;

		/// <summary>
		/// Gadget-wide sampling period in seconds, copied into every value whose own
		/// SamplingInterval is still -1 after loading.
		/// </summary>
		private int		m_sampling_interval;
		/// <summary>
		/// Seconds of history kept per line in the time graph; the default 21600 keeps six hours of
		/// points.
		/// </summary>
		private int		m_data_hold_length;
		/// <summary>
		/// Seconds of visible x range; in quarter-hour mode it also sets the x-axis span from the
		/// quarter start and the length of both helper lines.
		/// </summary>
		private int		m_data_show_length;
		
		private GraphGadgetKind m_kind;
		private string			m_button_text;		
		private GraphGadgetType m_graph_type;
		private GraphLegend.Placement 	m_legend_placement;
		private bool					m_legend_visible;

		private bool	m_save_buffer_to_file;
		private string	m_buffer_file_name;
		/// <summary>
		/// Minimum seconds of project time between two writes of the buffer file.
		/// </summary>
		private int		m_minimal_save_interval;

		private bool	m_fixed_y_axis;
		private double  m_y_axis_min;
		private double  m_y_axis_max;

		private Color m_graph_background_color;

		// Graph settings
		private GraphComponent			m_graph_component;
		/// <summary>
		/// When true, the time-graph branch of Refresh moves the x axis to a window ending at the
		/// current project time; when false, that branch leaves the axes alone.
		/// </summary>
		private bool					m_auto_scroll;

		/// <summary>
		/// Set only while the dialog from graph_button_Click is open, so that a Button kind graph
		/// is redrawn only while it can be seen.
		/// </summary>
		private bool					m_is_showing;
		
		//********** Methods manipulating with DATA ***********
		private struct DateValue
		{
			public DateTime Date;
			public double Value;

			public DateValue(DateTime date_time, double val)
			{
				Date = date_time;
				Value = val;
			}
		}

		//*******************************
		// Runtime helper structures		
		private class Line
		{
			public ArrayList	Values;

			public Line()
			{
				Values = new ArrayList();
			}
		}

		/// <summary>
		/// One Line per entry of m_values, allocated by InitGraphLines in the same order.
		/// </summary>
		private Line[] m_all_lines;
		
		//*************************
		//*************************
		// Constructor of the class
 		//**************/
		public GraphGadget(VisualsManipulation value_provider) : base(value_provider)
		{
			m_values = new ArrayList();
			m_all_lines = null;
			
			// Defaults that stay in effect when the XML omits an element or when its value fails
			// to parse.
			m_sampling_interval = 10;
			m_data_hold_length	= 21600;
			m_data_show_length	= 21600;
			
			m_kind				= GraphGadgetKind.Graph;
			m_button_text		= "Graph";
			m_legend_placement	= GraphLegend.Placement.LeftTop;
			m_legend_visible	= true;

			m_save_buffer_to_file	= false;
			m_buffer_file_name		= "";
			m_minimal_save_interval = 60;

			m_fixed_y_axis = false;
			m_y_axis_min		= 0;
			m_y_axis_max        = 100;

			m_auto_scroll		= true;
				
			m_is_showing		= false;

			m_graph_background_color = Color.White;
		}
				
		/// <summary>
		/// Loads a descriptor from XML
		/// </summary>
		public override string[] LoadFromXML(XmlReader reader, string definiton_file_path)
		{
			// Records whether the XML gave a graph background colour; if it did not, the gadget's
			// own background colour is used once parsing ends.
			bool background_color_set = false;
			try
			{
				// A missing or unreadable Kind attribute is swallowed, which leaves the Graph
				// default.
				m_kind = Auxiliary.StringFromXMLAttribute(reader, "Kind").Equals("Graph") ? GraphGadgetKind.Graph : GraphGadgetKind.Button;
			}
			catch
			{}

			// A self-closing gadget element has no children, so the read loop is skipped rather
			// than reading into the next element.
			if (!reader.IsEmptyElement)
			{
				// Walks the children of the gadget element, each case reading its own element,
				// until the end element named Graph is reached.
				while (Auxiliary.ReadAndMoveToContent(reader))
				{
					if (reader.NodeType != XmlNodeType.EndElement)
					{
						switch (reader.LocalName)
						{
							case "Location":
								GadgetLocation = ObjectLocation.LoadFromXML(reader);
								break;
								
							case "VisualAttributes":
								VisualAttributes = ObjectVisualAttributes.LoadFromXML(reader, true);
								break;

							case "GraphBackgroundColor":
								m_graph_background_color = ObjectVisualAttributes.ColorFromXMLAttr(reader);
								background_color_set = true;
								break;
								
							// Accepts two layouts of plotted lines: older Value elements that
							// carry the variable in their attributes, and newer GraphLine elements
							// that carry it in a nested Value child. An entry that fails to parse
							// is dropped and the remaining entries are still read.
							case "Values":
								if (reader.IsEmptyElement)
								{
									break;
								}

								while (Auxiliary.ReadAndMoveToContent(reader))
								{
									if (reader.NodeType != XmlNodeType.EndElement)
									{
										if (reader.LocalName == "Value")
										{
											try
											{
												m_values.Add(TouchGraphValue.LoadFromXMLOld(reader));
											}
											catch
											{}
										}

										if (reader.LocalName == "GraphLine")
										{
											try
											{
												m_values.Add(TouchGraphValue.LoadFromXML(reader));
											}
											catch
											{}
										}
									}

									// Leaves the inner loop at the closing Values tag, so the
									// outer loop continues with the next sibling element.
									if (reader.LocalName == "Values" && reader.NodeType == XmlNodeType.EndElement)
									{
										break;
									}
								}

								break;
								
							case "SamplingInterval":
								try
								{
									// XmlConvert parses with invariant rules; a bad number throws,
									// is swallowed, and leaves the earlier value in place.
									m_sampling_interval = XmlConvert.ToInt32(Auxiliary.StringFromXMLAttribute(reader, "Value"));
								}
								catch
								{}
								break;
								
							case "DataHoldLength":
								try
								{
									m_data_hold_length = XmlConvert.ToInt32(Auxiliary.StringFromXMLAttribute(reader, "Value"));;
								}
								catch
								{}
								break;

							case "ShownDataLength":
								try
								{
									m_data_show_length = XmlConvert.ToInt32(Auxiliary.StringFromXMLAttribute(reader, "Value"));;
								}
								catch
								{}
								break;
					
							case "ButtonText":
								try
								{
									m_button_text = Auxiliary.StringFromXMLAttribute(reader, "Value");
								}
								catch
								{}
								break;
					
							case "LegendPlacement":
								try
								{
									// The placement name is parsed ignoring case, so "lefttop" and
									// "LeftTop" give the same value.
									m_legend_placement = (GraphLegend.Placement)Enum.Parse(typeof(GraphLegend.Placement), Auxiliary.StringFromXMLAttribute(reader, "Value"), true);
								}
								catch
								{}
								break;
					
							case "LegendVisible":
								try
								{
									m_legend_visible = XmlConvert.ToBoolean(Auxiliary.StringFromXMLAttribute(reader, "Value"));
								}
								catch
								{}
								break;

							case "SaveBufferToFile":
								try
								{
									m_save_buffer_to_file = XmlConvert.ToBoolean(Auxiliary.StringFromXMLAttribute(reader, "Value"));
								}
								catch
								{}
								break;

							case "BufferFileName":
								try
								{
									m_buffer_file_name = Auxiliary.StringFromXMLAttribute(reader, "Value");
								}
								catch
								{}
								break;							
													
							case "MinimalSaveInterval":
								try
								{
									m_minimal_save_interval = XmlConvert.ToInt32(Auxiliary.StringFromXMLAttribute(reader, "Value"));
								}
								catch
								{}
								break;
								
							case "YAxis":
								try
								{
									// The three attributes are parsed separately, so a missing
									// Minimum, for example, keeps only that default and the other
									// two are still read.
									m_fixed_y_axis = XmlConvert.ToBoolean(Auxiliary.StringFromXMLAttribute(reader, "Fixed"));
								}
								catch
								{}

								try
								{
									m_y_axis_min = XmlConvert.ToDouble(Auxiliary.StringFromXMLAttribute(reader, "Minimum"));
								}
								catch
								{}

								try
								{
									m_y_axis_max = XmlConvert.ToDouble(Auxiliary.StringFromXMLAttribute(reader, "Maximum"));
								}
								catch
								{}
								break;

							case "QuarterHourSettings":
								// Replaces the whole quarter-hour struct, including its runtime
								// fields, with the freshly read settings.
								m_quarter_hour = QuarterHourSettings.LoadFromXML(reader);
								break;

							case "Type":
								try
								{
									// The graph type is taken from the element's text content, not
									// from an attribute.
									m_graph_type = StringToGraphType(reader.ReadString());
								}
								catch
								{}
								break;
								
							default:
								break;
						}
					}
					
					if (reader.LocalName == "Graph" && reader.NodeType == XmlNodeType.EndElement)
					{
						break;
					}
				}
			}

			// Falls back to the gadget background so that the plot area matches the gadget when no
			// separate colour is configured.
			if (!background_color_set)
			{
				m_graph_background_color = this.VisualAttributes.BackgroundColor;
			}
			
			// The variable names are returned only when at least one plotted value exists; with an
			// empty list, the quarter-hour estimate and counter names are not returned either.
			if (m_values.Count > 0)
			{
				ArrayList retval = new ArrayList();

				int id = 0;
				foreach (TouchGraphValue graph_val in m_values)
				{
					// The assignment rewrites ValueName in place and adds the same string to the
					// result, so every later GetValueImage call uses the resolved name.
					retval.Add(graph_val.ValueName = ValueProvider.VariablesManipulation.GetVariableSVC(graph_val.ConnectionName, graph_val.ValueName));

					// -1 is the TouchGraphValue default meaning "not configured". For example,
					// with a gadget interval of 10, an entry that has no SamplingInterval child is
					// sampled every 10 seconds.
					if (graph_val.SamplingInterval == -1)
					{
						graph_val.SamplingInterval = m_sampling_interval;
					}

					id++;
				}

				// In quarter-hour mode, the estimate and counter variables are resolved in place
				// and appended after the line variables, each only when its name is not the empty
				// string.
				if (m_graph_type == GraphGadgetType.QuarterHourMax)
				{
					if (m_quarter_hour.EstimatedValue != "")
					{	
						retval.Add(m_quarter_hour.EstimatedValue = ValueProvider.VariablesManipulation.GetVariableSVC(m_quarter_hour.EstimatedValueConnectionId, m_quarter_hour.EstimatedValue));
					}

					if (m_quarter_hour.Counter != "")
					{
						retval.Add(m_quarter_hour.Counter = ValueProvider.VariablesManipulation.GetVariableSVC(m_quarter_hour.CounterConnectionId, m_quarter_hour.Counter));
					}
				}

				return (string[])retval.ToArray(typeof(string));
			}

			return new string[0];
		}

		public Color GraphBackgroundColor
		{
			get
			{
				return m_graph_background_color;
			}
		}
				
		public GraphGadgetKind Kind
		{get{return m_kind;}}

		public string ButtonText
		{get{return m_button_text;}}

		/// <summary>
		/// Returns null until GraphComp is set, and callers use the result directly, so GraphComp
		/// must be assigned before InitGraphLines or Refresh runs.
		/// </summary>
		private TimeGraphImplementation GetGraphImplementation()
		{
			if (m_graph_component != null)
			{
				return m_graph_component.GraphImplementation;
			}
			else
				return null;
		}

		public GraphLegend.Placement GraphLegendPlacement
		{get {return m_legend_placement;}}

		public bool LegendVisible
		{get{return m_legend_visible;}}
		
		public bool SaveBufferToFile
		{get {return m_save_buffer_to_file;}}
		public string BufferFileName
		{get {return m_buffer_file_name;}}
		public int MinimalSaveInterval
		{get {return m_minimal_save_interval;}}

		public bool FixedYAxis
		{get{return m_fixed_y_axis;}}
		public double YAxisMin
		{get{return m_y_axis_min;}}
		public double YAxisMax
		{get{return m_y_axis_max;}}
	
		public GraphComponent GraphComp
		{
			set 
			{
				m_graph_component = value;
			}

			get
			{
				return m_graph_component;
			}
		}
		
		public bool AutoScroll
		{
			set 
			{
				this.m_auto_scroll = value;
			}

			get
			{
				return this.m_auto_scroll;
			}
		}

		
		/// <summary>
		/// Rebuilds the graph from the configuration. It clears all existing lines, adds one
		/// GraphLine per value in list order with the value's GUID as its ID, and seeds each line
		/// with the variable's current value at the current project time. Any points already
		/// buffered are discarded, so LoadValuesFromBuffer must run after this call, not before it.
		/// </summary>
		public void InitGraphLines()
		{
			GetGraphImplementation().Legend.IsEnabled = m_legend_visible;
			GetGraphImplementation().Legend.LegendPlacement = m_legend_placement;

			m_all_lines = new Line[m_values.Count];

			for (int i = 0; i < m_all_lines.Length; i++)
			{
				m_all_lines[i] = new Line();
			}

			// Clearing first keeps repeated calls from stacking duplicate lines with the same IDs.
			GetGraphImplementation().LinesBuffer.ClearAllLines();

			foreach (TouchGraphValue tgv in m_values)
			{							
				VariableImage var_image = ValueProvider.GetValueImage(tgv.ValueName);
	
				GraphLine line = GetGraphImplementation().LinesBuffer.AddLine();
				line.Name = tgv.Description;
				// This ID is the only link that Refresh uses to find the value that feeds a line.
				line.ID = tgv.GraphLineGuid;
				
				// specify graphic attributes
				line.Color	= tgv.Color;
				// This style is only a default: when the variable image exists, a digital variable
				// gets a Step style and any other type stays LineOnly.
				line.DrawingStyle = GraphLine.GraphLineDrawingStyle.LineOnly;
				line.ShowMeasuredValues = tgv.HighlightMeasuredValues;
				line.Width = (float)tgv.Width;
				

				if (var_image != null)
				{
					line.DataBuffer.AddValue(ValueProvider.ProjectTime, Convert.ToDouble(var_image.Value));

					if (var_image.VariableType == VariableType.DigitalType)
					{
						line.DrawingStyle = GraphLine.GraphLineDrawingStyle.Step;
					}
					else
					{
						line.DrawingStyle = GraphLine.GraphLineDrawingStyle.LineOnly;
					}
				}

				// Sets an initial window from 55 seconds before to 5 seconds after the current
				// project time; auto scroll in Refresh replaces it later.
				GetGraphImplementation().XAxis.ShownDataMax = ValueProvider.ProjectTime.AddSeconds(5).Ticks;
				GetGraphImplementation().XAxis.ShownDataMin = ValueProvider.ProjectTime.AddSeconds(-55).Ticks;
				if (m_fixed_y_axis)
				{
					GetGraphImplementation().YAxis.ShownDataMin = this.m_y_axis_min;
					GetGraphImplementation().YAxis.ShownDataMax = this.m_y_axis_max;
				}
			}

			// The two helper lines are added after the value lines and hidden from the legend.
			// They have no matching TouchGraphValue, so Refresh fills them separately from the
			// estimate variable.
			if (m_graph_type == GraphGadgetType.QuarterHourMax)
			{
				m_quarter_hour.ideal_line = GetGraphImplementation().LinesBuffer.AddLine();
				m_quarter_hour.ideal_line.Name = IDEAL_ESTIMATED_LINE;
				m_quarter_hour.ideal_line.Color = Color.Green;
				m_quarter_hour.ideal_line.DrawingStyle = GraphLine.GraphLineDrawingStyle.LineOnly;
				m_quarter_hour.ideal_line.ShowInLegend = false;
				m_quarter_hour.ideal_line.ShowMeasuredValues = false;

				m_quarter_hour.estimated_line = GetGraphImplementation().LinesBuffer.AddLine();
				m_quarter_hour.estimated_line.Name = MAX_ESTIMATED_LINE;
				m_quarter_hour.estimated_line.Color = Color.Blue;
				m_quarter_hour.estimated_line.DrawingStyle = GraphLine.GraphLineDrawingStyle.LineOnly;
				m_quarter_hour.estimated_line.ShowInLegend = false;
				m_quarter_hour.estimated_line.ShowMeasuredValues = false;
			}

			// Requests a repaint so the newly built lines appear without waiting for the next
			// Refresh.
			m_graph_component.Invalidate();
		}		
		

		/// <summary>
		/// Serialises sampling and buffer saving inside Refresh, so that one pass finishes adding
		/// and trimming points before another pass, or a save, reads the buffers.
		/// </summary>
		object m_lock = new object();

		/// <summary>
		/// Runs one update tick. The current graph type picks the branch that samples variables
		/// into lines and sets the axes; afterwards the graph is redrawn only when it is visible
		/// and either drawn inline or shown in the open dialog. Any exception ends the tick
		/// silently, which leaves the lines as they were.
		/// </summary>
		public override void Refresh(bool is_visible)
		{
			try
			{
				switch (m_graph_type)
				{
					case GraphGadgetType.TimeGraph:
					{
						lock (m_lock)
						{
							// Each line is matched to its value by GUID; a line with no matching
							// value is still trimmed by age.
							for (int i = 0; i < GetGraphImplementation().LinesBuffer.Count; i++)
							{
								GraphLine line = GetGraphImplementation().LinesBuffer[i];

								foreach (TouchGraphValue tgv in m_values)
								{
									if (tgv.GraphLineGuid == line.ID)
									{
										TimeSpan si = ValueProvider.ProjectTime - tgv.LastRefreshTime;

										// A value is sampled once its interval has elapsed, or
										// when project time has moved backwards, so a clock reset
										// does not stop sampling until time catches up. For
										// example, with a last refresh at 10:00:30 and an interval
										// of 10 seconds, a refresh at 10:00:41 sees 11 seconds and
										// samples.
										if (si.TotalSeconds >= tgv.SamplingInterval || ValueProvider.ProjectTime < tgv.LastRefreshTime)
										{
											VariableImage var_iamge = ValueProvider.GetValueImage(tgv.ValueName);
											if (var_iamge != null)
											{
												line.DataBuffer.AddValue(ValueProvider.ProjectTime, Convert.ToDouble(var_iamge.Value));
											}

											// The refresh time is updated even when no image was
											// found, so a failed read also waits a full interval
											// before the next try.
											tgv.LastRefreshTime = ValueProvider.ProjectTime;
										}
									}
								}

								// Drops points older than the hold length; with 21600 seconds and
								// a project time of 12:00, every point before 06:00 is removed.
								line.DataBuffer.RemoveAllDataBefore(ValueProvider.ProjectTime - TimeSpan.FromSeconds(m_data_hold_length));
								line.DataBuffer.RecountValues();
							}							
														
							if (this.m_save_buffer_to_file)
							{
								DateTime now = ValueProvider.ProjectTime;
								// m_last_buffer_save_time starts at DateTime.MinValue, so the
								// first tick with saving enabled writes the file at once.
								TimeSpan diff = TimeSpan.FromTicks(now.Ticks - m_last_buffer_save_time.Ticks);
								if (diff.TotalSeconds >= this.m_minimal_save_interval)
								{
									SaveValuesToBuffer(m_buffer_file_name);
									m_last_buffer_save_time = ValueProvider.ProjectTime;
								}
							}
						}

						if (m_auto_scroll)
						{
							DateTime ts = ValueProvider.ProjectTime - TimeSpan.FromSeconds(m_data_show_length);
							// The left edge gets an extra margin of one hundredth of the shown
							// length. With 21600 seconds the margin is 216 seconds, so the axis
							// starts 6 hours, 3 minutes and 36 seconds before now and ends at now.
							GetGraphImplementation().XAxis.ShownDataMin = ts.Ticks - TimeSpan.FromSeconds(m_data_show_length).Ticks/100;
							GetGraphImplementation().XAxis.ShownDataMax = ValueProvider.ProjectTime.Ticks;
							GetGraphImplementation().RecountAxes();

							if (m_fixed_y_axis)
							{
								GetGraphImplementation().YAxis.ShownDataMin = this.m_y_axis_min;
								GetGraphImplementation().YAxis.ShownDataMax = this.m_y_axis_max;
							}
							else
							{
								GetGraphImplementation().SetAll_Y_DataVisible();
							}
						}

						break;
					}

					case GraphGadgetType.QuarterHourMax:
					{
						// In quarter-hour mode the x position of a point is the start of the
						// current quarter-hour in ticks plus the counter value read as seconds.
						DateTime last_qh_start = GetLastQHStart();

						double NT = last_qh_start.Ticks;

						lock (m_lock)
						{
							VariableImage EstimateValue;
							EstimateValue = ValueProvider.GetValueImage(m_quarter_hour.EstimatedValue);

							VariableImage Counter;
							Counter = ValueProvider.GetValueImage(m_quarter_hour.Counter);

							if (Counter != null)
							{
								// A counter lower than its previous reading marks a new period, so
								// the value lines are emptied before the first point of that
								// period is added. For example, a reading of 3 after 899 clears
								// them.
								bool counter_cleared = Convert.ToDouble(Counter.Value) < m_quarter_hour.last_counter;

								for (int i = 0; i < GetGraphImplementation().LinesBuffer.Count; i++)
								{
									GraphLine line = GetGraphImplementation().LinesBuffer[i];

									foreach (TouchGraphValue tgv in m_values)
									{
										if (tgv.GraphLineGuid == line.ID)
										{
											if (counter_cleared)
											{
												line.DataBuffer.Clear();
											}

											TimeSpan si = ValueProvider.ProjectTime - tgv.LastRefreshTime;

											if (si.TotalSeconds >= tgv.SamplingInterval)
											{
												VariableImage var_iamge = ValueProvider.GetValueImage(tgv.ValueName);
												if (var_iamge != null)
												{
													// For a quarter that started at 10:15 and a counter
													// of 120, the point is placed at the tick value of
													// 10:17, so the x position follows the counter
													// rather than the wall clock.
													line.DataBuffer.AddValue(NT + TimeSpan.FromSeconds(Convert.ToDouble(Counter.Value)).Ticks, Convert.ToDouble(var_iamge.Value));
												}

												tgv.LastRefreshTime = ValueProvider.ProjectTime;
											}
										}
									}

									line.DataBuffer.RecountValues();

									// The counter is stored inside the line loop, so last_counter
									// changes only when at least one line exists.
									m_quarter_hour.last_counter = Convert.ToDouble(Counter.Value);
								}

								// The ideal line is rebuilt on every tick as a straight ramp from
								// zero at the quarter start to the estimate at the end of the
								// shown span.
								if (m_quarter_hour.ideal_line != null && EstimateValue != null)
								{
									m_quarter_hour.ideal_line.DataBuffer.Clear();
									m_quarter_hour.ideal_line.DataBuffer.AddValue(NT, 0);
									m_quarter_hour.ideal_line.DataBuffer.AddValue(NT + TimeSpan.FromSeconds(m_data_show_length).Ticks, Convert.ToDouble(EstimateValue.Value));
									m_quarter_hour.ideal_line.DataBuffer.RecountValues();
								}

								// The estimate line is a horizontal line at the estimate across
								// the span, ending 10 ticks before the end of the ideal line.
								if (m_quarter_hour.estimated_line != null && EstimateValue != null)
								{
									m_quarter_hour.estimated_line.DataBuffer.Clear();
									m_quarter_hour.estimated_line.DataBuffer.AddValue(NT, Convert.ToDouble(EstimateValue.Value));
									m_quarter_hour.estimated_line.DataBuffer.AddValue(NT + TimeSpan.FromSeconds(m_data_show_length).Ticks - 10, Convert.ToDouble(EstimateValue.Value));
									m_quarter_hour.estimated_line.DataBuffer.RecountValues();
								}

								if (this.m_save_buffer_to_file)
								{
									DateTime now = ValueProvider.ProjectTime;
									TimeSpan diff = TimeSpan.FromTicks(now.Ticks - m_last_buffer_save_time.Ticks);
									if (diff.TotalSeconds >= this.m_minimal_save_interval)
									{
										SaveValuesToBuffer(m_buffer_file_name);
										m_last_buffer_save_time = ValueProvider.ProjectTime;
									}
								}
							}
						}						

						DateTime ts = ValueProvider.ProjectTime - TimeSpan.FromSeconds(m_data_show_length);
						// The x axis is pinned to the quarter start plus the shown length; with a
						// shown length of 900 seconds it covers exactly the current quarter-hour.
						GetGraphImplementation().XAxis.ShownDataMin = NT;
						GetGraphImplementation().XAxis.ShownDataMax = NT + TimeSpan.FromSeconds(m_data_show_length).Ticks;
						GetGraphImplementation().RecountAxes();

						if (m_fixed_y_axis)
						{
							GetGraphImplementation().YAxis.ShownDataMin = this.m_y_axis_min;
							GetGraphImplementation().YAxis.ShownDataMax = this.m_y_axis_max;
						}
						else
						{
							GetGraphImplementation().SetAll_Y_DataVisible();
						}

						break;
					}
				}
				
				// Samples are still collected while the gadget is hidden; only the redraw is
				// skipped.
				if (is_visible)
				{
					if (m_kind == GraphGadgetKind.Graph || m_is_showing)
					{
						GetGraphImplementation().Redraw();
					}
				}
			}	
			catch
			{
			}
		}
		

		DateTime m_last_buffer_save_time = DateTime.MinValue;

		/// <summary>
		/// Overwrites the file with every line in the buffer, helper lines included. Each line is
		/// written as a GraphLine element with its name and GUID, followed by one Value element per
		/// point holding its raw X and Y, where X is in ticks in both modes. Any write error is
		/// swallowed.
		/// </summary>
		private void SaveValuesToBuffer(string file_name)
		{
			try
			{
				XmlTextWriter writer = new XmlTextWriter(file_name, System.Text.Encoding.UTF8);
				writer.Formatting = Formatting.Indented;

				writer.WriteStartDocument();
				writer.WriteStartElement("TouchscreenGraphData");

				for (int i = 0; i < GetGraphImplementation().LinesBuffer.Count; i++)
				{
					GraphLine line = GetGraphImplementation().LinesBuffer[i];

					writer.WriteStartElement("GraphLine");
					writer.WriteAttributeString("Name", line.Name);
					writer.WriteAttributeString("Guid", XmlConvert.ToString(line.ID));

					foreach (GraphValue gval in line.DataBuffer)
					{
						writer.WriteStartElement("Value");
						writer.WriteAttributeString("X", XmlConvert.ToString(gval.X));
						writer.WriteAttributeString("Y", XmlConvert.ToString(gval.Y));
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
				}

				writer.WriteEndElement();
				writer.WriteEndDocument();

				writer.Close();
			}
			catch
			{}
		}

		/// <summary>
		/// Appends the points from a file written by SaveValuesToBuffer to existing lines whose ID
		/// or name matches, so InitGraphLines must already have built the lines. A missing file
		/// does nothing, and a read error stops loading without any report. DTD processing is
		/// prohibited and no resolver is set, so no external entities or documents are fetched.
		/// </summary>
		public void LoadValuesFromBuffer(string file_name)
		{
			if (File.Exists(file_name))
			{
				using (FileStream fs = new FileStream(file_name, FileMode.Open, FileAccess.Read))
				{
					XmlReader reader = null;

					try
					{
						XmlTextReader text_reader = new XmlTextReader(fs);
						text_reader.DtdProcessing = DtdProcessing.Prohibit;
						text_reader.XmlResolver = null;
						reader = text_reader;

						// Move to root
						reader.MoveToContent();

						// Read Main Body
						if (!reader.IsEmptyElement)
						{
							while (Auxiliary.ReadAndMoveToContent(reader))
							{
								if (reader.NodeType != XmlNodeType.EndElement)
								{
									switch (reader.LocalName)
									{
										case "GraphLine":
										{
											try
											{
												string name = Auxiliary.StringFromXMLAttribute(reader, "Name");
												Guid graph_line_guid = new Guid(Auxiliary.StringFromXMLAttribute(reader, "Guid"));

												foreach (GraphLine line in GetGraphImplementation().LinesBuffer)
												{
													// Matching by name as well as by GUID lets lines
													// that receive a new GUID when recreated, such as
													// the helper lines, still pick up their saved
													// points.
													if (line.ID == graph_line_guid || line.Name == name)
													{
														if (!reader.IsEmptyElement)
														{
															while (Auxiliary.ReadAndMoveToContent(reader))
															{
																if (reader.NodeType != XmlNodeType.EndElement)
																{
																	if (reader.LocalName == "Value")
																	{
																		try
																		{
																			// Points are added in file order; a Value element
																			// whose X or Y fails to parse is skipped on its own.
																			line.DataBuffer.AddValue(
																				XmlConvert.ToDouble(Auxiliary.StringFromXMLAttribute(reader, "X")),
																				XmlConvert.ToDouble(Auxiliary.StringFromXMLAttribute(reader, "Y")));
																		}
																		catch
																		{}
																	}
																}

																if (reader.LocalName == "GraphLine" && reader.NodeType == XmlNodeType.EndElement)
																{
																	break;
																}
															}
														}
													}
												}
											}
											catch
											{}
											break;
										}
									}
								}
							}
						}
					}
					catch
					{}
				}
			}
		}

		/// <summary>
		/// One plotted variable: its configuration from the XML plus LastRefreshTime, which Refresh
		/// uses to pace sampling of that variable.
		/// </summary>
		private class TouchGraphValue
		{
			private string m_value_name = null;
			private string m_connection_name = null;
			private Color m_color;
			private int m_sampling_interval;
			private string m_description;
			private double m_width;
			private bool m_highlight_measured_values;


			private GraphLine m_graph_line;
			private Guid m_guid;
			/// <summary>
			/// DateTime.MinValue makes the first Refresh see a huge elapsed time, so the variable
			/// is sampled at once.
			/// </summary>
			public DateTime LastRefreshTime = DateTime.MinValue;

			public string ValueName
			{
				get
				{
					return m_value_name;
				}

				set
				{
					m_value_name = value;
				}
			}

			public string ConnectionName
			{
				get
				{
					return m_connection_name;
				}

				set
				{
					m_connection_name = value;
				}
			}

			public Color Color
			{
				get
				{
					return m_color;
				}

				set
				{
					m_color = value;
				}
			}

			public int SamplingInterval
			{
				get
				{
					return m_sampling_interval;
				}

				set
				{
					m_sampling_interval = value;
				}
			}

			public string Description
			{
				get
				{
					return m_description;
				}

				set
				{
					m_description = value;
				}
			}

			public double Width
			{
				get
				{
					return m_width;
				}

				set
				{
					m_width = value;
				}
			}

			public bool HighlightMeasuredValues
			{
				get
				{
					return m_highlight_measured_values;
				}

				set
				{
					m_highlight_measured_values = value;
				}
			}

			public GraphLine GraphLine
			{
				get{return m_graph_line;}
				set{m_graph_line = value;}
			}
			
			public Guid GraphLineGuid
			{
				get{return m_guid;}
				set{m_guid = value;}
			}

			/// <summary>
			/// -1 marks the sampling interval as unset so that GraphGadget.LoadFromXML can replace
			/// it with the gadget interval; a width of 1 and highlighted measured values are the
			/// defaults.
			/// </summary>
			public TouchGraphValue()
			{
				m_sampling_interval = -1;
				m_width = 1;
				m_highlight_measured_values = true;
			}
		
			/// <summary>
			/// Reads the older layout, in which the variable name, its connection id, the
			/// description and the GUID are attributes of the Value element, and Color,
			/// SamplingInterval, Width and HighlightMeasuredValues are child elements. Reading
			/// stops at the closing Value tag. A missing description falls back to the variable
			/// name. A missing or bad GUID gets a fresh one, so saved buffers for that line can
			/// then match it only by name.
			/// </summary>
			public static TouchGraphValue LoadFromXMLOld(XmlReader reader)
			{
				TouchGraphValue retval = new TouchGraphValue();

				try
				{
					retval.ValueName = Auxiliary.StringFromXMLAttribute(reader, "Name");

					// The connection id attribute is read in a separate XML namespace passed as
					// the third argument.
					string conneection_id = Auxiliary.StringFromXMLAttribute(reader, "cId", "http://dev.jalmedor.net/xml/esgid");
					retval.ConnectionName = conneection_id;
				}
				catch
				{}	
	
				try
				{
					retval.Description = Auxiliary.StringFromXMLAttribute(reader, "Description");
				}
				catch
				{
					retval.Description = retval.ValueName;
				}
				
				try
				{
					retval.GraphLineGuid = new Guid(Auxiliary.StringFromXMLAttribute(reader, "Guid"));
				}
				catch
				{
					retval.GraphLineGuid = Guid.NewGuid();
				}
				
				if (!reader.IsEmptyElement)
				{
					while (Auxiliary.ReadAndMoveToContent(reader))
					{
						try
						{
							if (reader.NodeType != XmlNodeType.EndElement)
							{
								switch (reader.LocalName)
								{
									case "Color":
										retval.Color = ObjectVisualAttributes.ColorFromXMLAttr(reader);
										break;

									case "SamplingInterval":
										try
										{
											retval.SamplingInterval = Convert.ToInt32(Auxiliary.StringFromXMLAttribute(reader, "Value"));
										}
										catch
										{}
										break;

									case "Width":
										try
										{
											retval.Width = Convert.ToDouble(reader.ReadString());
										}
										catch
										{}
										break;

									case "HighlightMeasuredValues":
										try
										{
											retval.HighlightMeasuredValues = XmlConvert.ToBoolean(reader.ReadString());
										}
										catch
										{}
										break;
								}
							}

							if (reader.LocalName == "Value" && reader.NodeType == XmlNodeType.EndElement)
							{
								break;
							}
						}
						catch
						{}
					}
				}

				return retval;
			}

			/// <summary>
			/// Reads the newer layout: the description and GUID are attributes of GraphLine, the
			/// variable name and connection come from a nested Value child, and the same style
			/// children follow. Reading stops at the closing GraphLine tag.
			/// </summary>
			public static TouchGraphValue LoadFromXML(XmlReader reader)
			{
				TouchGraphValue retval = new TouchGraphValue();
				
				try
				{
					retval.Description = Auxiliary.StringFromXMLAttribute(reader, "Description");
				}
				catch
				{
					retval.Description = retval.ValueName;
				}

				try
				{
					retval.GraphLineGuid = new Guid(Auxiliary.StringFromXMLAttribute(reader, "Guid"));
				}
				catch
				{
					retval.GraphLineGuid = Guid.NewGuid();
				}
				
				if (!reader.IsEmptyElement)
				{
					while (Auxiliary.ReadAndMoveToContent(reader))
					{
						// Each child is read inside its own try block, so one bad child does not
						// abort the rest of the entry.
						try
						{
							if (reader.NodeType != XmlNodeType.EndElement)
							{
								switch (reader.LocalName)
								{
									case "Value":
										try
										{
											retval.ValueName = Auxiliary.StringFromXMLAttribute(reader, "Name");

											string conneection_id = Auxiliary.StringFromXMLAttribute(reader, "cId", "http://dev.jalmedor.net/xml/esgid");
											retval.ConnectionName = conneection_id;
										}
										catch
										{}
										break;

									case "Color":
										retval.Color = ObjectVisualAttributes.ColorFromXMLAttr(reader);
										break;

									case "SamplingInterval":
										try
										{
											retval.SamplingInterval = Convert.ToInt32(Auxiliary.StringFromXMLAttribute(reader, "Value"));
										}
										catch
										{}
										break;

									case "Width":
										try
										{
											retval.Width = Convert.ToDouble(reader.ReadString());
										}
										catch
										{}
										break;

									case "HighlightMeasuredValues":
										try
										{
											retval.HighlightMeasuredValues = XmlConvert.ToBoolean(reader.ReadString());
										}
										catch
										{}
										break;
								}
							}

							if (reader.LocalName == "GraphLine" && reader.NodeType == XmlNodeType.EndElement)
							{
								break;
							}
						}
						catch
						{}
					}
				}

				return retval;
			}
		}

		////////////////////////////////////////////
		// Quarter hour settings
		////////////////////////////////////////////
		public struct QuarterHourSettings
		{
			/// <summary>
			/// Names of the variables that drive the quarter-hour chart. Refresh reads the estimate
			/// as a y level and the counter as seconds elapsed since the quarter start; both names
			/// are resolved in place by GraphGadget.LoadFromXML.
			/// </summary>
			public string EstimatedValue;
			public string Counter;
			public string EstimatedValueConnectionId;
			public string CounterConnectionId;

			/// <summary>
			/// Previous counter reading, kept to detect the reset that starts a new quarter; it
			/// starts at 0.
			/// </summary>
			internal double last_counter;
			/// <summary>
			/// Helper lines created by InitGraphLines; Refresh skips each one while it is still
			/// null.
			/// </summary>
			internal GraphLine ideal_line;
			internal GraphLine estimated_line;

			/// <summary>
			/// Reads the EstimatedValue and Counter elements, each taking the Name and connection
			/// id from its Value child, and stops at the closing QuarterHourSettings tag. A field
			/// whose element is absent stays null.
			/// </summary>
			public static QuarterHourSettings LoadFromXML(XmlReader reader)
			{
				QuarterHourSettings retval;

				retval = new QuarterHourSettings();

				if (!reader.IsEmptyElement)
				{
					while (Auxiliary.ReadAndMoveToContent(reader))
					{
						if (reader.NodeType != XmlNodeType.EndElement)
						{
							switch (reader.LocalName)
							{
								case "EstimatedValue":
								{
									if (!reader.IsEmptyElement)
									{
										while (Auxiliary.ReadAndMoveToContent(reader))
										{
											if (reader.NodeType != XmlNodeType.EndElement)
											{
												switch (reader.LocalName)
												{
													case "Value":
													{
														try
														{
															retval.EstimatedValue = Auxiliary.StringFromXMLAttribute(reader, "Name");
															retval.EstimatedValueConnectionId = Auxiliary.StringFromXMLAttribute(reader, "cId", "http://dev.jalmedor.net/xml/esgid");
														}
														catch
														{}
														break;
													}
												}
											}
											
											if (reader.LocalName == "EstimatedValue" && reader.NodeType == XmlNodeType.EndElement)
											{
												break;
											}
										}
									}
									break;
								}

								case "Counter":
								{
									if (!reader.IsEmptyElement)
									{
										while (Auxiliary.ReadAndMoveToContent(reader))
										{
											if (reader.NodeType != XmlNodeType.EndElement)
											{
												switch (reader.LocalName)
												{
													case "Value":
													{
														try
														{
															retval.Counter = Auxiliary.StringFromXMLAttribute(reader, "Name");
															retval.CounterConnectionId = Auxiliary.StringFromXMLAttribute(reader, "cId", "http://dev.jalmedor.net/xml/esgid");
														}
														catch
														{}
														break;
													}
												}
											}

											if (reader.LocalName == "Counter" && reader.NodeType == XmlNodeType.EndElement)
											{
												break;
											}
										}
									}
									break;
								}
							}
						}

						if (reader.LocalName == "QuarterHourSettings" && reader.NodeType == XmlNodeType.EndElement)
						{
							break;
						}
					}
				}

				return retval;
			}
		}

		/// <summary>
		/// Because this is a struct stored in a field, Refresh and InitGraphLines change its
		/// members in place through the field; working on a local copy would lose updates such as
		/// last_counter and the helper lines.
		/// </summary>
		private QuarterHourSettings m_quarter_hour;
		public QuarterHourSettings QuarterHour;

		/// <summary>
		/// Maps the four placement names by exact, case-sensitive match; any other text gives
		/// LeftTop.
		/// </summary>
		private GraphLegend.Placement StringToLegendPlacement(string legend_placement_string)
		{
			switch (legend_placement_string)
			{
				case "LeftTop":
				{
					return GraphLegend.Placement.LeftTop;
				}

				case "RightTop":
				{
					return GraphLegend.Placement.RightTop;
				}

				case "LeftBottom":
				{
					return GraphLegend.Placement.LeftBottom;
				}
		
				case "RightBottom":
				{
					return GraphLegend.Placement.RightBottom;
				}
			}

			return GraphLegend.Placement.LeftTop;
		}

		/// <summary>
		/// Matches exact, case-sensitive names; any other text, including different casing, gives
		/// TimeGraph.
		/// </summary>
		private GraphGadgetType StringToGraphType(string graph_type)
		{
			switch (graph_type)
			{
				case "TimeGraph":
				{
					return GraphGadgetType.TimeGraph;
				}

				case "QuarterHourMax":
				{
					return GraphGadgetType.QuarterHourMax;
				}
			}

			return GraphGadgetType.TimeGraph;
		}

		/// <summary>
		/// Opens the graph in a modal GraphForm. In windowed touchscreen mode the dialog is a
		/// fixed, centred dialog sized to the touch window; otherwise it is maximised. The owner
		/// and TopMost are taken from the main touchscreen form so the dialog stays in front of it.
		/// m_is_showing is true only while ShowDialog blocks, which lets Refresh redraw a Button
		/// kind graph during that time, and the using block disposes the form afterwards.
		/// </summary>
		internal void graph_button_Click(object sender, EventArgs e)
		{
			using (GraphForm gf = new GraphForm(this))
			{
				if (this.ValueProvider != null && this.ValueProvider.TouchscreenWindowed)
				{
					gf.WindowState = FormWindowState.Normal;
					gf.StartPosition = FormStartPosition.CenterParent;
					gf.Size = this.ValueProvider.TouchWindowSize;
					gf.FormBorderStyle = FormBorderStyle.FixedDialog;
				}
				else
				{
					gf.WindowState = FormWindowState.Maximized;
				}

				gf.Owner = TouchscreenForm.TouchscreenMainForm;
				gf.TopMost = TouchscreenForm.TouchscreenMainForm.TopMost;
				m_is_showing = true;
				gf.ShowDialog();
				m_is_showing = false;
			}
		}

		private DateTime GetLastQHStart()
		{
			DateTime dt = ValueProvider.ProjectTime;
			// Rounds project time down to a multiple of 15 minutes counted from tick zero; for
			// example, 10:37:12 becomes 10:30:00 on the same day.
			DateTime last_qh_start = new DateTime(dt.Ticks - (ValueProvider.ProjectTime.Ticks % TimeSpan.FromMinutes(15).Ticks));
			return last_qh_start;
		}
	}
}
