/*
 * Orders gadgets by the Y coordinate of their top edge, smallest first, for use with generic
 * sorting.
 */
using System.Collections.Generic;

namespace RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.Comparers
{
    class TopBoundYcoordinateGadgetsComparer : IComparer<GadgetBase>
    {
        public int Compare(GadgetBase x, GadgetBase y)
        {
            if (x.Geometry.Y < y.Geometry.Y)
            {
                return -1;
            }
            return 1;
        }
    }
}
