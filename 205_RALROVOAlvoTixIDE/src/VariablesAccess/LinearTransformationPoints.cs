/*
 * Holds a list of interpolation points, either empty or filled with the Clone() result of each
 * point in a LinearInterpolation, keeping that collection's order.
 */
using System.Collections;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.AlvoTix.IDE.VariablesAccess
{
    class LinearTransformationPoints
    {
        public ArrayList Points { get; set; }

        public LinearTransformationPoints (LinearInterpolation interpolation)
        {
            Points = new ArrayList ();
            foreach (InterpolationPoint point in interpolation) {
                Points.Add (point.Clone ());
            }
        }

        public LinearTransformationPoints ()
        {
            Points = new ArrayList ();
        }
    }

}
