using System.Linq;

namespace RALROVO.Diagrams.Wpf.Utilities
{
    //
    // Summary:
    //     this defines the state of an object beginning from a starting point on the grid
    //         and going further up to a certain grid point: defines whether this is free, filled
    //         or there are intersecting lines
    public enum GridSpaceState
    {
        /// <summary>
        /// FREE has no occupancy, FILLED is occupied, and WITHLINES means lines cross the grid
        /// span.
        /// </summary>
        FREE, FILLED, WITHLINES
    }
}
