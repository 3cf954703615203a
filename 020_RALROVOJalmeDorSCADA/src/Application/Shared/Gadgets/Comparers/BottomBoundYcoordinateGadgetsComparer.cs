/*
 * Orders gadgets by the Y coordinate of their bottom edge (Y + Height), smallest first, for use
 * with generic sorting.
 */
using System.Collections.Generic;

namespace RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.Comparers
{
    class BottomBoundYcoordinateGadgetsComparer : IComparer<GadgetBase>
    {
        public int Compare(GadgetBase x, GadgetBase y)
        {
            if ((x.Geometry.Y + x.Geometry.Height) < (y.Geometry.Y + y.Geometry.Height))
            {
                return -1;
            }
            return 1;
        }
    }
}
