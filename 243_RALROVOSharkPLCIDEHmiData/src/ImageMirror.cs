namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Describes the image flipping mode
    /// </summary>
    public enum ImageMirror
    {
        /// <summary>
        /// The image is not mirrored
        /// </summary>
        None,
        /// <summary>
        /// The image is flippend horizontally
        /// </summary>
        Horizontal,
        /// <summary>
        /// The image is flipped vertically
        /// </summary>
        Vertical,
    }
}
