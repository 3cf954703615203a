namespace RALROVO.Diagrams.Wpf.Utilities
{
    /// <summary> Point with Integer precission</summary>
    public struct PointI
    {
        /// <summary>
        /// This type has no equality or hash overrides, so comparisons use the default value-type
        /// equality.
        /// </summary>
        int m_x, m_y;
        /// <summary> the x coordinate</summary>
        public int X { get { return m_x; } set { m_x = value; } }
        /// <summary> the y coordinate</summary>
        public int Y { get { return m_y; } set { m_y = value; } }

        /// <summary> Constructor </summary>
        public PointI(int x, int y) { m_x = x; m_y = y; }
    }
}
