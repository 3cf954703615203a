using System;
using System.Windows;

namespace RALROVO.Diagrams.Wpf
{
    /// <summary>
    /// Metadata of a diagram element's property, telling whether its changes affect the element's
    /// bounds. Written from its callers (300's geometries).
    /// </summary>
    public class DiagramElementPropertyMetadata : FrameworkPropertyMetadata
    {
        [Flags]
        public enum DiagramElementPropertyMetadataOptions
        {
            None = 0,
            AffectBounds = 1
        }

        public DiagramElementPropertyMetadata(object defaultValue, DiagramElementPropertyMetadataOptions options,
            PropertyChangedCallback propertyChangedCallback, CoerceValueCallback coerceValueCallback)
            : base(defaultValue, propertyChangedCallback, coerceValueCallback)
        {
            Options = options;
        }

        public DiagramElementPropertyMetadataOptions Options { get; private set; }
    }
}
