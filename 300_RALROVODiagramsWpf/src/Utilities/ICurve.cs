/*
 * Cloneable curve contract: nearest-point lookup, optionally with distance, and translation by
 * offset.
 */
using System;
using System.Windows;

namespace RALROVO.Diagrams.Wpf.Utilities
{
    public interface ICurve : ICloneable
    {
        Point FindNearestPoint(Point P);
        Point FindNearestPoint(Point P, out float distance);
        void Move(Size offset);
    }
}
