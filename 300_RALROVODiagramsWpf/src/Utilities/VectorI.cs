namespace RALROVO.Diagrams.Wpf.Utilities
{
    /// <summary> 2-dim Vector with Integer precission</summary>
    public struct VectorI
    {
        /// <summary>
        /// This holds the same data as PointI, but as a separate type it marks a displacement.
        /// </summary>
        int m_x;
        int m_y;
        /// <summary> the x coordinate</summary>
        public int X { get { return m_x; } set { m_x = value; } }
        /// <summary> the y coordinate</summary>
        public int Y { get { return m_y; } set { m_y = value; } }

        /// <summary> Constructor</summary>
        public VectorI(int x, int y) { m_x = x; m_y = y; }
    }
}
