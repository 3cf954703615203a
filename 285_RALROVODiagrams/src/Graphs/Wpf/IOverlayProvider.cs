/*
 * A cloneable helper that creates an overlay on a DiagramToolLayer, updates it and removes it.
 */
using RALROVO.Diagrams.Wpf;
using System;
using System.Windows;

namespace RALROVO.Diagrams.Graphs.Wpf
{
    public interface IOverlayProvider : ICloneable
    {
        object CreateOverlay(DiagramToolLayer layer);
        void UpdateOverlay();
        void RemoveOverlay();
    }
}
