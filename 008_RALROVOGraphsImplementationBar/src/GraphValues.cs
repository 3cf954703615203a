using System;
using System.Collections;
using System.Drawing;

namespace RALROVO.Graphs.Implementation.Bar
{
	#region GraphSubValue
	/// <summary>
	/// Graph value representation for generic graph.
	/// </summary>
	public class GraphSubValue
	{
		protected double m_sub_value;
		protected int m_sub_value_index;
		protected string m_name;
		protected GraphValue m_parent_graph_value;
		
		///<summary>
		/// Creates a GraphSubValue for a given GraphValue with supplied index.
		///</summary>
		public GraphSubValue (GraphValue gv, double val)
		{
			m_parent_graph_value = gv;
			// The index is the parent's count before this sub value is added. The caller must
			// append it to the parent's list right after construction, as AddBarSubValue and
			// AddFunctionSubValue do, or indices will repeat.
			m_sub_value_index = gv.GetSubValuesCount();
			m_name = "";
			m_sub_value = val;
		}

		///<summary>
		/// The value of the column.
		///</summary>
		public double SubValue
		{
			get
			{
				return m_sub_value;
			}
			set
			{
				m_sub_value = value;
			}
		}

		///<summary>
		/// The sub value's index.
		///</summary>
		public int SubValueIndex
		{
			get
			{
				return m_sub_value_index;
			}
		}

		///<summary>
		/// The value's name.
		///</summary>
		public string Name
		{
			get
			{
				return m_name;
			}
			set
			{
				m_name = value;
			}
		}

		///<summary>
		/// The sub value's parent GraphValue.
		///</summary>
		public GraphValue ParentGraphValue
		{
			get
			{
				return m_parent_graph_value;
			}
		}
	}
	#endregion

	#region GraphBarSubValue
	/// <summary>
	/// Graph value representation for simple bar graph.
	/// </summary>
	public class GraphBarSubValue : GraphSubValue
	{
		private IDrawingPropertiesProvider m_normal_display_properties;
		private IDrawingPropertiesProvider m_active_display_properties;
		private double m_above_position;
		private bool m_is_active;

		///<summary>
		/// Drawing properties for non active state.
		///</summary>
		public IDrawingPropertiesProvider NormalDrawing
		{
			get
			{
				return m_normal_display_properties;
			}
			set
			{
				m_normal_display_properties = value;
			}
		}

		///<summary>
		/// Drawing properties for active state.
		///</summary>
		public IDrawingPropertiesProvider ActiveDrawing
		{
			get
			{
				return m_active_display_properties;
			}
			set
			{
				m_active_display_properties = value;
			}
		}

		///<summary>
		/// Which drawing properties can be get from this sub value.
		///</summary>
		public IDrawingPropertiesProvider DrawingStyle
		{
			get
			{
				// The active providers are returned while IsActive is set, and the normal ones
				// otherwise. Either may be null if it was supplied as null.
				if(!m_is_active)
					return m_normal_display_properties;
				else
					return m_active_display_properties;
			}
		}

		///<summary>
		/// Displaying in Above mode only. Graphic value + result of all bars above the current one.
		///</summary>
		public double AbovePosition
		{
			get
			{
				return m_above_position;
			}
			set
			{
				m_above_position = value;
			}
		}

		///<summary>
		/// Indicates an active state of the sub value.
		///</summary>
		public bool IsActive
		{
			get
			{
				return m_is_active;
			}
			set
			{
				m_is_active = value;
			}
		}

		///<summary>
		/// Creates a GraphBarSubValue for a given GraphValue and a BarGraph.
		///</summary>
		public GraphBarSubValue (GraphValue gv, double val, string name, IDrawingPropertiesProvider normal, IDrawingPropertiesProvider active) :
			base (gv, val)
		{
			m_name = name;
			m_normal_display_properties = normal;
			m_active_display_properties = active;
			// New sub values always start inactive.
			m_is_active = false;
		}
	}
	#endregion

	#region GraphFunctionSubValue
	/// <summary>
	/// Graph sub value representation for function graph. Connetion lives between one sub value and the next sub value but not with the last.
	/// </summary>
	public class GraphFunctionSubValue : GraphSubValue
	{
		private double m_sub_value_begin;
		private double m_sub_value_duration;

		///<summary>
		/// Connection begin.
		///</summary>
		public double SubValueBegin
		{
			get
			{
				return m_sub_value_begin;
			}
		}

		///<summary>
		/// Connection end.
		///</summary>
		public double SubValueEnd
		{
			get
			{
				// The end is derived and never stored. Begin 1 with duration 2.5 gives an end of
				// 3.5.
				return m_sub_value_begin + m_sub_value_duration;
			}
		}

		///<summary>
		/// Connection duration value.
		///</summary>
		public double SubValueDuration
		{
			get
			{
				return m_sub_value_duration;
			}
		}

		///<summary>
		/// Creates a GraphFunctionSubValue for a given GraphValue and a BarGraph.
		///</summary>
		public GraphFunctionSubValue (GraphValue gv, double val, double val_beg, double val_dur) :
			base (gv, val)
		{
			m_sub_value_begin = val_beg;
			m_sub_value_duration = val_dur;
		}

		///<summary>
		/// Returns true if this sub value is the last one in the parent GraphFunctionValue.
		///</summary>
		public bool IsLast()
		{
			// The index was fixed at creation, so this compares it with the parent's current
			// count. Only the sub value whose index is count - 1 or higher reports true.
			if(m_sub_value_index >= (m_parent_graph_value.GetSubValuesCount() - 1))
				return true;
			else
				return false;
		}
	}
	#endregion

	#region GraphValue
	/// <summary>
	/// Base for accessing GraphBarValue and GraphFunctionValue.
	/// </summary>
	public class GraphValue
	{
		protected double m_max_value;
		protected double m_min_value;
		protected double m_begin;
		protected double m_duration;
		protected string m_name;
		protected object m_tag_object;
		protected ArrayList m_values;
		protected int m_value_index;
		protected BarGraph m_bar_graph;

		///<summary>
		/// The whole column's value.
		///</summary>
		public double SimpleValue
		{
			get
			{
				// This is the full height of the column, from the lowest to the highest extreme.
				// For min -2 and max 8 it is 10.
				return m_max_value - m_min_value;
			}
		}

		///<summary>
		/// Column maximum value.
		///</summary>
		public double MaxValue
		{
			get
			{
				return m_max_value;
			}
		}

		///<summary>
		/// Column minimum value.
		///</summary>
		public double MinValue
		{
			get
			{
				return m_min_value;
			}
		}

		///<summary>
		/// Name/description of the value. Default value is the value's index.
		///</summary>
		public string Name
		{
			get
			{
				return m_name;
			}
			set
			{
				m_name = value;
			}
		}

		///<summary>
		/// Generic object associated with the value.
		///</summary>
		public object TagObject
		{
			get
			{
				return m_tag_object;
			}
			set
			{
				m_tag_object = value;
			}
		}

		///<summary>
		/// Value's unique index.
		///</summary>
		public int ValueIndex
		{
			get
			{
				return m_value_index;
			}
		}

		///<summary>
		/// Begin coordinate value.
		///</summary>
		public double Begin
		{
			get
			{
				return m_begin;
			}
			set
			{
				m_begin = value;
			}
		}

		///<summary>
		/// End coordinate value. Requires Begin cooordinate to be set first.
		///</summary>
		public double End
		{
			get
			{
				return m_begin + m_duration;
			}
			set
			{
				// Stores only the duration relative to the current Begin. Changing Begin
				// afterwards moves End by the same amount. With Begin 2, setting End to 5 stores a
				// duration of 3.
				m_duration = value - m_begin;
			}
		}

		///<summary>
		/// Length of this GraphValue. Begin-End value.
		///</summary>
		public double Duration
		{
			get
			{
				return m_duration;
			}
		}

		#region Construction
		///<summary>
		/// Creates a GraphValue with index as name. Beginning value is set to 0.
		///</summary>
		public GraphValue (BarGraph bar_graph)
		{
			// The default name is the data buffer count at creation time. Function values also
			// take their name from this count, not from the function list.
			CreateGraphValue(bar_graph, bar_graph.DataBuffer.Count.ToString());
		}

		///<summary>
		/// Creates a GraphValue with the provided name as name. Beginning value is set to 0.
		///</summary>
		public GraphValue (BarGraph bar_graph, string name)
		{
			CreateGraphValue(bar_graph, name);
		}

		///<summary>
		/// Content setup.
		///</summary>
		private void CreateGraphValue (BarGraph bar_graph, string name)
		{
			m_bar_graph = bar_graph;
			m_name = name;
			//m_value_index is set in derived classes
			m_begin = 0;
			m_duration = 0;
			m_max_value = 0;
			m_min_value = 0;
			m_values = new ArrayList();
		}
		#endregion

		#region Methods
		///<summary>
		/// Adds a sub value to the GraphValue.
		///</summary>
		public void AddGraphSubValue (double value_begin, double value_duration)
		{
			RecountMaxMin();
		}

		///<summary>
		/// Recounting extreme values. Allways needed when a GraphValue gets updated.
		///</summary>
		public virtual void RecountMaxMin ()
		{
		}

		///<summary>
		/// Returns a reference of the sub value with supplied index. Returns null if the index is invalid.
		///</summary>
		public virtual object GetSubValue (int index)
		{
			// Out-of-range indices, including negative ones, give null instead of throwing.
			if(index < 0 || index >= GetSubValuesCount())
				return null;
			return m_values[index];
		}

		///<summary>
		/// Count of all sub values within this GraphValue.
		///</summary>
		public int GetSubValuesCount ()
		{
			return m_values.Count;
		}

		///<summary>
		/// Removes the sub value with supplied index.
		///</summary>
		public bool RemoveSubValue (int index)
		{
			// Returns false and changes nothing for an out-of-range index.
			if(index < 0 || index >= GetSubValuesCount())
				return false;
			m_values.RemoveAt(index);
			RecountMaxMin();
			return true;
		}

		///<summary>
		/// ToString method. Request the SimpleValue value which is max-min value.
		///</summary>
		public override string ToString ()
		{
			return SimpleValue.ToString();
		}

		///<summary>
		/// Counting min and max values for BarGraphValue's value. Returns the SimpleValue value.
		///</summary>
		protected double RecountAddingMaxMin ()
		{
			// Both extremes start at the graph's Zero rather than 0, so the stack grows away from
			// that baseline and the range always includes it.
			m_max_value = m_bar_graph.Zero;
			m_min_value = m_bar_graph.Zero;

			// Positive sub values stack upward and zero or negative ones stack downward, each
			// keeping its own running total. With Zero 0 and values 3, -2, 5, the AbovePosition
			// values are 3, -2 and 8, max is 8, min is -2, and the result is 10. The cast in the
			// loop means every item must be a GraphBarSubValue.
			foreach(GraphBarSubValue item in m_values)
			{
				if(item.SubValue > 0)
				{
					m_max_value += item.SubValue;
					item.AbovePosition = m_max_value;
				}
				else
				{
					m_min_value += item.SubValue;
					item.AbovePosition = m_min_value;
				}
			}
			// Equal extremes, for example when there are no sub values or all of them are 0, are
			// widened by one on each side. That gives a span of 2 instead of 0.
			if(m_max_value == m_min_value)
			{
				m_max_value++;
				m_min_value--;
			}
			return m_max_value - m_min_value;
		}

		///<summary>
		/// Counting min and max values from absolute values.
		///</summary>
		protected double RecountAbsoluteMaxMin ()
		{
			// The range always includes Zero. With Zero 0 and values 4 and 7, max is 7 and min
			// stays 0.
			m_max_value = m_bar_graph.Zero;
			m_min_value = m_bar_graph.Zero;
			foreach(GraphSubValue item in m_values)
			{
				m_max_value = Math.Max(m_max_value, item.SubValue);
				m_min_value = Math.Min(m_min_value, item.SubValue);
			}
			// This widens the range the same way as the adding recount, so the span is never 0.
			if(m_max_value == m_min_value)
			{
				m_max_value++;
				m_min_value--;
			}
			return m_max_value - m_min_value;
		}
		#endregion
	}
	#endregion

	#region GraphBarValue
	/// <summary>
	/// Used for accessing an individual bar. All colors, values are set for all other columns of the same index.
	/// </summary>
	public class GraphBarValue : GraphValue
	{
		///<summary>
		/// Default constructor. Name is set to the index number. End coordinate is set depending on the last GraphBarValue duration value or BarGraph.BarsDefaultDuration if this is the first bar.
		///</summary>
		public GraphBarValue (BarGraph parent) :
			base (parent)
		{
			double begin;
			// A new bar begins where the existing bars end, or at 0 if the buffer is empty. Its
			// width is BarsDefaultDuration.
			if(m_bar_graph.DataBuffer.Count > 0)
				begin = m_bar_graph.GraphBarsEnd();
			else
				begin = 0; //default static begin value
			CreateGraphBarValue(begin, m_bar_graph.BarsDefaultDuration);
		}

		///<summary>
		/// End coordinate is set depending on the provided duration value.
		///</summary>
		public GraphBarValue (BarGraph parent, double begin, double duration) :
			base (parent)
		{
			CreateGraphBarValue(begin, duration);
		}

		///<summary>
		/// Content setup.
		///</summary>
		private void CreateGraphBarValue (double begin, double duration)
		{
			m_begin = begin;
			m_duration = duration;
			// The index is the buffer count before this bar is added, so the bar has to be
			// appended to DataBuffer after construction for indices to stay unique.
			m_value_index = m_bar_graph.DataBuffer.Count;
		}

		///<summary>
		/// Returns a reference of the sub value with supplied index. Returns null if the index is invalid.
		///</summary>
		public override object GetSubValue (int index)
		{
			if(index < 0 || index >= GetSubValuesCount())
				return null;
			return m_values[index] as GraphBarSubValue;
		}

		///<summary>
		/// Returns true if at least one of the sub values within this GraphBarValue is Active.
		///</summary>
		public bool IsSubBarSelected ()
		{
			// Stops at the first active sub value. With no sub values the result is false.
			foreach(GraphBarSubValue item in m_values)
				if(item.IsActive)
					return true;
			return false;
		}

		///<summary>
		/// Recounting extreme values. Allways needed when this GraphValue gets updated.
		///</summary>
		public override void RecountMaxMin ()
		{
			// Simple and Above stack the sub values, while Behind and NextTo use the largest and
			// smallest single values. Any other kind leaves the extremes as they were.
			switch(m_bar_graph.BarsKind)
			{
				case BarsKindType.Simple:
				case BarsKindType.Above:
					RecountAddingMaxMin();
					break;

				case BarsKindType.Behind:
				case BarsKindType.NextTo:
					RecountAbsoluteMaxMin();
					break;
			}
		}

		///<summary>
		/// Adds a GraphBarSubValue to GraphBarValue with supplied IDrawingPropertiesProvider providers.
		///</summary>
		public GraphBarSubValue AddBarSubValue (double val, string name,
			IDrawingPropertiesProvider normal, IDrawingPropertiesProvider active)
		{
			GraphBarSubValue sv =
				new GraphBarSubValue (this, val, name, normal, active);
			m_values.Add(sv);
			// Recounting right after the append keeps MaxValue, MinValue and every AbovePosition
			// consistent with the new list.
			RecountMaxMin();
			return sv;
		}
	}
	#endregion

	#region GraphFunctionValue
	/// <summary>
	/// Used for accessing and managing a function value.
	/// </summary>
	public class GraphFunctionValue : GraphValue
	{
		private Pen m_pen;

		///<summary>
		/// Drawing properties of this value.
		///</summary>
		public Pen DrawingPen
		{
			get
			{
				return m_pen;
			}
			set
			{
				m_pen = value;
			}
		}

		///<summary>
		/// Construction. Values of begin and end coordinates are set to 0.
		///</summary>
		public GraphFunctionValue (BarGraph parent, Pen p) :
			base (parent)
		{
			// Function values are numbered by the function list count, kept separate from bar
			// indices, so the value is expected to be appended to FunctionValues afterwards.
			m_value_index = m_bar_graph.FunctionValues.Count;
			m_pen = p;
		}

		///<summary>
		/// Returns a reference of the sub value with supplied index. Returns null if the index is invalid.
		///</summary>
		public override object GetSubValue (int index)
		{
			if(index < 0 || index >= GetSubValuesCount())
				return null;
			return m_values[index] as GraphFunctionSubValue;
		}

		///<summary>
		/// Returns the last sub value or null when there is no sub values available.
		///</summary>
		public GraphFunctionSubValue GetLastFunctionSubValue ()
		{
			// With no sub values there is nothing to return, and null is returned without
			// indexing.
			if(GetSubValuesCount() == 0)
				return null;
			return GetSubValue(GetSubValuesCount() - 1) as GraphFunctionSubValue;
		}

		///<summary>
		/// Recounting extreme values. Allways needed when this GraphValue gets updated.
		///</summary>
		public override void RecountMaxMin ()
		{
			RecountAbsoluteMaxMin();
		}

		///<summary>
		/// Adds a GraphFunctionSubValue to GraphFunctionValue.
		///</summary>
		public GraphFunctionSubValue AddFunctionSubValue (double val, double begin, double duration)
		{
			GraphFunctionSubValue sv =
				new GraphFunctionSubValue (this, val, begin, duration);
			m_values.Add(sv);
			// The extremes cover all function sub values added so far, together with Zero.
			RecountMaxMin();
			return sv;
		}
	}
	#endregion
}
