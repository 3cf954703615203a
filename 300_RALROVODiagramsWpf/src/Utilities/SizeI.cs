namespace RALROVO.Diagrams.Wpf.Utilities
{
    /// <summary>
    /// Vector with Integer precission
    /// </summary>
    public struct SizeI
    {
        /// <summary>
        /// The fields are declared height first, but the constructor takes width first.
        /// </summary>
        int m_Height;
        int m_Width;
        /// <summary> The height of the vector</summary>
        public int Height { get { return m_Height; } set { m_Height = value; } }
        /// <summary> The width of the vector</summary>
        public int Width { get { return m_Width; } set { m_Width = value; } }
        /// <summary> Constructor</summary>
        public SizeI(int width, int height) { m_Width = width; m_Height = height; }
    }
}
