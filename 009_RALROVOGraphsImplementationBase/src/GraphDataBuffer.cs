/*
 * Holds the points of one graph line in an ArrayList ordered by X. It tracks the X and Y bounds
 * and each point's Angle toward the next point. AddValue appends a point, widens the bounds and
 * sets the previous point's angle incrementally. InsertValue places a point by binary search and
 * then rebuilds all bounds and angles through RecountValues. A line counts as digital when it has
 * state names, and its Y values are then indexes into that list. GetNearest and InsertValue rely
 * on the X order, which appending in rising X or calling Sort keeps.
 */
using System;
using System.Collections;

namespace RALROVO.Graphs.Implementation.Base
{
    //内嵌GraphValue的容器
    public class GraphDataBuffer
    {
        //容器
        private ArrayList m_values;
        //x与y的最小值和最大值
        private double m_x_min, m_x_max, m_y_max, m_y_min;
        //Digit字符
        private ArrayList m_states_names;
        //xmin
        public double XMin 
        { 
            get { return m_x_min;} 
        }

        //xmax
        public double XMax
        { 
            get { return m_x_max;} 
        }

        //ymax
        public double YMax
        {
            get { return m_y_max; }
        }
        
        //ymin
        public double YMin
        {
            get { return m_y_min;}
        }

        //计算Max与Min的中间值
        public double YMid
        {
            get {return (m_y_max + m_y_min) / 2;}
        }

        //全量值
        public ArrayList RawDataValues
        {
            get{return m_values;} 
        }

        //是否是Digit线
        public bool DigitalLine
        {
            get { return m_states_names != null && m_states_names.Count > 0; }
        }

        //Digit字符,这里是Enum类型中对应的名字
        //如一些状态 pause play等
        public ArrayList StatesNames
        {
            get { return m_states_names;}
            set { m_states_names = value;}
        }

        public GraphDataBuffer()
        {
            m_values = new ArrayList();
            m_states_names = new ArrayList();
            InicializeMaxMin();
        }
        
        //索引器
        public GraphValue this[int index]
        {
            get { return m_values[index] as GraphValue; }
        }
               
        //计算个数
        public int Count
        {
            get{return m_values.Count;}
        }

        //初始化
        private void InicializeMaxMin()
        {
            // Starting min at MaxValue and max at MinValue lets the first point set both bounds.
            // An empty buffer therefore reports XMin greater than XMax.
            m_x_min = Double.MaxValue;
            m_x_max = Double.MinValue;
            m_y_max = Double.MinValue;
            m_y_min = Double.MaxValue;
        }
        
        //用于两个参数的填任，内部自动生成GraphValue并添加到数据集中
        public GraphValue AddValue(double x, double y)
        {
            GraphValue dv = new GraphValue(x, y);
            AddValue(dv);
            return dv;
        }

        //用于时间参数的添加
        //内部自动生成GraphValue
        public GraphValue AddValue(DateTime x, double y)
        {
            // Time values are stored as DateTime ticks in X.
            GraphValue dv = new GraphValue(x.Ticks, y);
            AddValue(dv);
            return dv;
        }
        
        //将GraphValue值插入到内部缓冲区
        //如果y = NaN，则不添加
        public GraphValue AddValue(GraphValue data)
        {
            // A point with NaN Y is not stored, but it is still returned to the caller.
            if (Double.IsNaN(data.Y) == false)
            {
                m_values.Add(data);
                RecountLastValue(data);
            }
            return data;
        }

        //添加状态值，自动创建GraphValue
        //y为状态名称的索引
        public GraphValue AddValue(double x, string state)
        {
            // A new state name is appended and a known one reuses its index. Adding "play", then
            // "pause", then "play" stores Y values 0, 1 and 0.
            if (m_states_names.Contains(state) == false) 
                m_states_names.Add(state);
            return this.AddValue(x, m_states_names.IndexOf(state));
        }

        //插入值
        public GraphValue InsertValue(double x, double y)
        {
            return InsertValue(new GraphValue(x,y));
        }
        //将一个新创建的GraphVale插入到底层数据结构中
        public GraphValue InsertValue(GraphValue gv)
        {
            GraphValue nearest_value;
            int index;

            // GetNearest gives the first point whose X is not less than gv.X. It gives null when
            // gv.X lies past every point or the buffer is empty, and then the point is simply
            // appended.
            nearest_value = GetNearest(gv.X);
            if (nearest_value == null)
                return AddValue(gv);
            
            index = m_values.IndexOf(nearest_value);
            if (nearest_value.X < gv.X) index++;
            index = Math.Max(index, 0);
            m_values.Insert(index, gv);
            // A full recount is needed because the inserted point changes its left neighbour's
            // angle, which the append-only update cannot reach.
            RecountValues();
            return gv;
        }

        //删除这个值
        public void Remove(GraphValue gv)
        {
            // Bounds and angles are not recomputed here.
            m_values.Remove(gv);
        }

        //删除指定时间之前（含）的所有数据
        public void RemoveAllDataBefore(DateTime remove_all_till_this_time)
        {
            // Matches are collected first because removing from m_values while enumerating it
            // would break the enumerator.
            ArrayList aux_collection_4_remove = new ArrayList();
            foreach(GraphValue gv in m_values)
                if (gv.X <= remove_all_till_this_time.Ticks)
                    aux_collection_4_remove.Add(gv);
            foreach(GraphValue gv in aux_collection_4_remove)
                this.Remove(gv);
        }

        //清除数据
        public void Clear()
        {
            InicializeMaxMin();
            m_values.Clear();
        }

        //对已有的数据进行排序
        public void Sort()
        {
            m_values.Sort();
        }
        //根据给定值，找到容器中的Index
        public int GetIndexOfValue(GraphValue dv_2_find)
        {
            if (dv_2_find == null) return -1;
            return m_values.IndexOf(dv_2_find);
        }
        
        //返回与给定值相距distance个位置的值
        public GraphValue GetNeighbour(GraphValue centre, int distance)
        {
            int index_of_centre;

            // Indexes are clamped to the ends. A centre not in the buffer has index -1, so with
            // distance 0 it returns the first point, and an empty buffer throws.
            index_of_centre = GetIndexOfValue(centre);
            if (index_of_centre + distance < 0) return m_values[0] as GraphValue;
            else if (index_of_centre + distance >= m_values.Count) return m_values[m_values.Count-1] as GraphValue;
            else return m_values[index_of_centre+distance] as GraphValue;
        }

        //找到最近的
        public GraphValue GetNearest(double x)
        {
            int match;

            if (m_values == null) return null;    
            // Searches with a double key compared against each point's X; a miss gives the
            // complement of the insert index.
            match = m_values.BinarySearch(x, new XKeyComparer());
            if (match < 0)
                match = ~match;
            // The result is null when x is past the last X or the buffer is empty. With duplicate
            // X values, any one of the equal points may be returned.
            if (match < m_values.Count)
                return m_values[match] as GraphValue;
            else return null;
        }

        /// <summary>
        /// Lets BinarySearch compare a bare double key with stored points by reading X from either
        /// argument. Anything that is neither a GraphValue nor a boxed double makes the cast throw.
        /// </summary>
        private class XKeyComparer : IComparer
        {
            public int Compare(object a, object b)
            {
                return XOf(a).CompareTo(XOf(b));
            }

            private static double XOf(object o)
            {
                GraphValue gv = o as GraphValue;
                return gv != null ? gv.X : (double)o;
            }
        }


        //得到了新的值,内部重新生成最大和最小值
        private void RecountLastValue(GraphValue dv)
        {
            if (dv == null || Double.IsNaN(dv.X) || Double.IsNaN(dv.Y) ) return;
            m_x_min = Math.Min(dv.X, m_x_min);
            m_x_max = Math.Max(dv.X, m_x_max);
            m_y_max = Math.Max(dv.Y, m_y_max);
            m_y_min = Math.Min(dv.Y, m_y_min);
            // A single X or a flat line would give a zero-width range. X is then widened by
            // TimeAxis.m_ticks_per_second on each side and Y by 1, so a lone point at Y 3 gives a
            // Y range of 2 to 4.
            if (m_x_max == m_x_min)
            {
                m_x_max += TimeAxis.m_ticks_per_second;
                m_x_min -= TimeAxis.m_ticks_per_second;
            }
            if (m_y_max == m_y_min)
            {
                m_y_max += 1;
                m_y_min -= 1;
            }

            //重新计算前一个点到当前点的角度
            int tmp_c = m_values.Count;
            // Assumes dv is the last element, so it sets the angle of the point just before it.
            if (tmp_c > 1)
            {
                GraphValue tmp_gv = m_values[tmp_c-2] as GraphValue;
                tmp_gv.Angle = Math.Atan2(dv.Y - tmp_gv.Y, dv.X - tmp_gv.X);
            }
        }
        
        //重新计算
        public void RecountValues()
        {
            InicializeMaxMin();
            foreach(GraphValue gv in m_values)
                RecountLastValue(gv);
            // Angles are redone pair by pair because RecountLastValue, called for each point
            // above, always targets the last two entries. The last point's Angle is not touched.
            for (int i = 1; i < m_values.Count; i++)
            {
                GraphValue prev_gv = m_values[i-1] as GraphValue;
                GraphValue cur_gv = m_values[i] as GraphValue;
                prev_gv.Angle = Math.Atan2(cur_gv.Y - prev_gv.Y, cur_gv.X - prev_gv.X);
            }
        }
        //遍历
        public IEnumerator GetEnumerator()
        {
            return m_values.GetEnumerator();
        }
    }
}
