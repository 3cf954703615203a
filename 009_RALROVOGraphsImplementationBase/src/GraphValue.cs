/*
 * A plotted point with double X and Y. Angle holds the direction to the following point once a
 * buffer computes it, and ordering compares X only.
 */
using System;

namespace RALROVO.Graphs.Implementation.Base
{
    //pri zmene tohoto znovy prepocitat value v dataBufferu
    public class GraphValue : IComparable
    {
        protected double m_x;
        protected double m_y;

        //到下一个点的角度
        public double Angle;
        public virtual double X 
        { 
            get{return m_x;}
            set{m_x = value;}
        }
        public virtual double Y
        {
            get { return m_y; }
            set { m_y = value;}
        }

        public GraphValue(double x, double y)
        {
            m_y = y;
            m_x = x;
            //先设置为NaN，添加下一个点时计算
            Angle = Double.NaN;
        }

        public bool IsValid()
        {
            return Double.IsNaN(X) == false && Double.IsNaN(Y) == false;
        }

        /// <summary>
        /// Returns -1 for any argument whose runtime type is not exactly GraphValue, subclasses
        /// included. A null argument throws from GetType.
        /// </summary>
        public int CompareTo(object obj)
		{
			if (typeof(GraphValue) == (obj).GetType())
				return X.CompareTo((obj as GraphValue).X);
			else return -1;
		}
    }
}
