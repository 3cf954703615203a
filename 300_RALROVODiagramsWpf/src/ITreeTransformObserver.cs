namespace RALROVO.Diagrams.Wpf
{
    /// <summary>
    /// This interface defines objects which are allowed to
    /// receive notification about propagation of transformation's
    /// change.
    /// </summary>
    public interface ITreeTransformObserver
    {
        /// <summary>
        /// Called when the transformation matrix for the diagram object changes.
        /// </summary>
        void OnDiagramTreeTransformChanged();
    }
}
