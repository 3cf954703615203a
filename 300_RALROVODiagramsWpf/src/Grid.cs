/*
 * Declares four axis directions, each with a negated twin, and a value that pairs one of them with
 * a float position on that axis.
 */
using System.Windows;

namespace RALROVO.Diagrams.Wpf
{
    public enum OrthoDirection
    {
        X,
        minusX,
        Y,
        minusY
    }
}

namespace RALROVO.Diagrams.Wpf.Utilities
{
    public struct HalfSpaceOrtho2D
    {
        public OrthoDirection direction;
        public float axisPosition;

        public HalfSpaceOrtho2D(OrthoDirection dir, float axPos)
        {
            direction = dir;
            axisPosition = axPos;
        }
    }
}
