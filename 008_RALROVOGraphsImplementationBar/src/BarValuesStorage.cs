/*
 * Keeps a bar graph's bars in an ArrayList of GraphBarValue objects. Each bar has one or more
 * sub-values. Each AddBarValue overload creates a GraphBarValue bound to the parent BarGraph, adds
 * sub-values with normal and active drawing properties, and then appends the bar. Most overloads
 * take these properties from the parent by sub-bar position. Selection is held in each
 * GraphBarSubValue's IsActive flag: ResetSelection clears these flags and GetSelectedSubBars
 * collects the ones that are set. The ICollection members pass through to the inner list.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace RALROVO.Graphs.Implementation.Bar
{
    public class BarValuesStorage : ICollection
    {
        /// <summary>
        /// Bars are kept in the order they were added, which is also their index order.
        /// </summary>
        ArrayList m_values;
        BarGraph m_parent_graph;

        public BarValuesStorage(BarGraph parent_graph)
        {
            m_values = new ArrayList();
            m_parent_graph = parent_graph;
        }

        /// <summary>
        /// Read-only. An out-of-range index such as -1 or Count returns null instead of throwing.
        /// </summary>
        public GraphBarValue this[int index]
        {
            get
            {
                if (index >= 0 && index < m_values.Count)
                {
                    return m_values[index] as GraphBarValue;
                }
                return null;
            }
        }
        public GraphBarValue AddBarValue(double val)
        {
            return AddBarValue(val, "");
        }

        /// <summary>
        /// A single sub-value takes slot 0's properties: false selects the normal set and true the
        /// active set.
        /// </summary>
        public GraphBarValue AddBarValue(double val, string name)
        {
            GraphBarValue bar_val = new GraphBarValue(m_parent_graph);
            bar_val.AddBarSubValue(val, name,
                m_parent_graph.GetDrawingProperties(0, false), m_parent_graph.GetDrawingProperties(0, true));
            m_values.Add(bar_val);
            return bar_val;
        }


        public GraphBarValue AddBarValue(double val1, double val2)
        {
            return AddBarValue(val1, "", val2, "");
        }

        /// <summary>
        /// Uses slots 0 and 1. Unlike the three-value and list overloads, this one leaves Name
        /// unset.
        /// </summary>
        public GraphBarValue AddBarValue(double val1, string name1, double val2, string name2)
        {            
            GraphBarValue bar_val = new GraphBarValue(m_parent_graph);
            bar_val.AddBarSubValue(val1, name1,
                m_parent_graph.GetDrawingProperties(0, false), m_parent_graph.GetDrawingProperties(0, true));
            bar_val.AddBarSubValue(val2, name2,
                m_parent_graph.GetDrawingProperties(1, false), m_parent_graph.GetDrawingProperties(1, true));
            m_values.Add(bar_val);
            return bar_val;
        }

        public GraphBarValue AddBarValue(double val1, double val2, double val3)
        {
            return AddBarValue(val1, "", val2, "", val3, "");
        }

        public GraphBarValue AddBarValue(double val1, string name1, double val2, string name2, 
            double val3, string name3)
        {
            GraphBarValue bar_val = new GraphBarValue(m_parent_graph);
            bar_val.AddBarSubValue(val1, name1,
                m_parent_graph.GetDrawingProperties(0, false), m_parent_graph.GetDrawingProperties(0, true));
            bar_val.AddBarSubValue(val2, name2,
                m_parent_graph.GetDrawingProperties(1, false), m_parent_graph.GetDrawingProperties(1, true));
            bar_val.AddBarSubValue(val3, name3,
               m_parent_graph.GetDrawingProperties(2, false), m_parent_graph.GetDrawingProperties(2, true));

            // Builds the name only after all sub-values are added, from the ToString text of Begin
            // and End joined by " - ".
            bar_val.Name = bar_val.Begin.ToString() + " - " + bar_val.End.ToString();

            m_values.Add(bar_val);
            return bar_val;
        }

        /// <summary>
        /// Only the first element's type is checked, so every element must have that same type or
        /// the loop's cast throws. A null or empty list, or any other first type, returns null and
        /// adds nothing.
        /// </summary>
        public GraphBarValue AddBarValue(ArrayList values_list)
        {
            if (values_list != null && values_list.Count > 0)
            {
                if (values_list[0] is double)
                {
                    ArrayList names_list = new ArrayList();

                    for (int i = 0; i < values_list.Count; i++)
                    {
                        names_list.Add("");
                    }

                    // The names list has the same length as the values, so the count check in the
                    // called overload passes.
                    return AddBarValue(values_list, names_list);
                }
                else if (values_list[0] is SubBarValueInfo)
                {
                    GraphBarValue bar_val = new GraphBarValue(m_parent_graph);
                    foreach (SubBarValueInfo item in values_list)
                    {
                        // Each item supplies its own drawing properties. This path does not set
                        // Name.
                        bar_val.AddBarSubValue(item.val, item.name, item.normal_drawing_properties,
                            item.active_drawing_properties);
                    }
                    m_values.Add(bar_val);
                    return bar_val;
                }
            }
            return null;
        }

        public GraphBarValue AddBarValue(ArrayList values_list, ArrayList names_list)
        {
            // Mismatched lengths return null before any bar is created.
            if (names_list.Count != values_list.Count)
            {
                return null;
            }

            GraphBarValue bar_val = new GraphBarValue(m_parent_graph);
            int index = 0;
            int name_index = 0;
            foreach (double val in values_list)
            {
                // An entry that isn't a string becomes a null name through the as cast.
                bar_val.AddBarSubValue(val, names_list[name_index++] as string,
                    m_parent_graph.GetDrawingProperties(index, false), m_parent_graph.GetDrawingProperties(index, true));
                index++;
                // Makes the drawing-property slots wrap around. For example, with
                // MaxPossibleSubBarsCount 3, five values use slots 0, 1, 2, 0, 1. A count of 0
                // makes this modulo throw DivideByZeroException.
                index %= (int)this.m_parent_graph.MaxPossibleSubBarsCount;
            }            

            bar_val.Name = bar_val.Begin.ToString() + " - " + bar_val.End.ToString();
            m_values.Add(bar_val);
            return bar_val;
        }


        /// <summary>
        /// Sets IsActive to false on every sub-value of every bar. The bars themselves are kept.
        /// </summary>
        public void ResetSelection()
        {
            foreach (GraphBarValue item in this.m_values)
            {
                for (int i = 0; i < item.GetSubValuesCount(); i++)
                {
                    (item.GetSubValue(i) as GraphBarSubValue).IsActive = false;
                }
            }
        }

        /// <summary>
        /// Removes all bars. Nothing else, including the parent graph, is told about it.
        /// </summary>
        public void ReleaseData()
        {
            this.m_values.Clear();
        }


        /// <summary>
        /// Retrieves list of selected subbar values
        /// </summary>
        /// <returns>list of selected subbar values</returns>
        public ArrayList GetSelectedSubBars()
        {
            // Results come in bar order and then sub-value order. If nothing is selected, the list
            // is empty rather than null.
            ArrayList result = new ArrayList();
            foreach (GraphBarValue item in this.m_values)
            {
                for (int i = 0; i < item.GetSubValuesCount(); i++)
                {
                    if ((item.GetSubValue(i) as GraphBarSubValue).IsActive)
                    {
                        result.Add(item.GetSubValue(i));
                    }
                }
            }
            return result;
        }


        #region ICollection interface implementation
        public bool IsSynchronized
        {
            get { return m_values.IsSynchronized; }
        }

        public int Count
        {
            get { return m_values.Count; }
        }
        public void CopyTo(Array array, int index)
        {
            m_values.CopyTo(array, index);
        }

        public object SyncRoot
        {
            get { return m_values.SyncRoot; }
        }

        /// <summary>
        /// Yields GraphBarValue items typed as object. As with ArrayList, adding or clearing bars
        /// during enumeration invalidates the enumerator.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return m_values.GetEnumerator();
        }

        #endregion
        
    }
}
