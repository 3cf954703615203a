/*
 * Keeps a PLCSchemaLayoutImpl2 layout over the given bounds together with a grid size. Both
 * ComputeRouteInCurrentLayout overloads return null, so callers get no route points from this
 * class.
 */
using Northwoods.Go;
using System.Drawing;

namespace RALROVO.AlvoTix.IDE.Gadgets.LineRouting
{
    public class PLCLineRoutingAlgorithmSimple : ILineRoutingAlgorithm
    {
        protected IOrthogonalLayout grid;
        protected float m_gridSize;
        private bool m_drawStates = false;
        private int overallSteps = 1;

        public PLCLineRoutingAlgorithmSimple(RectangleF bounds, float gridSize)
        {
            grid = new PLCSchemaLayoutImpl2(bounds);
            m_gridSize = gridSize;
        }

        public virtual PointF[] ComputeRouteInCurrentLayout(OrthoDirection toDir, IObstacle[] from, PointF to)
        {
            return null;
        }
        public virtual PointF[] ComputeRouteInCurrentLayout(OrthoDirection fromDir, OrthoDirection toDir, PointF from, PointF to)
        {
            return null;
        }

        /// <summary>
        /// Replacing the layout here takes the place of the one built by the constructor.
        /// </summary>
        public IOrthogonalLayout CurrentSchemaLayout { get { return grid; } set { grid = value; } }
    }
}
