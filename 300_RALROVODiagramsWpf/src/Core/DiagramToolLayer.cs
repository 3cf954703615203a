namespace RALROVO.Diagrams.Wpf
{
    /// <summary>
    /// The tool layers over and under the diagram tree (selection overlays, handles, the rubber
    /// band, decorations), in the diagram component's own frame.
    /// Written from its callers (233/285/300, the FBD editor 369).
    /// </summary>
    public class DiagramToolLayer : LayerBase
    {
        public DiagramComponent DiagramComponent
        {
            get { return DiagramComponent.GetDiagramComponent(this); }
        }
    }
}
