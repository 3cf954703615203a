namespace RALROVO.Controls.Wpf.Converters
{
    /// <summary>
    /// Says which screen dimension a scale is measured against.
    /// </summary>
    public enum ResolutionScaleType
    {
        Unknown,
        FHD_Width,
        /// <summary>
        /// Full HD is width 1920, height 1080
        /// </summary>
        FHD_Height
    }
}
