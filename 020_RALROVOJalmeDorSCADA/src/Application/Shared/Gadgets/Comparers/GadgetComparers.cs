/*
 * Two comparers order gadgets by the X of their left edge or of their right edge (X + Width). Each
 * returns -1 when x lies strictly before y and 1 otherwise, so equal positions also give 1.
 */
using System.Collections.Generic;

namespace RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.Comparers
{
	class LeftBoundXcoordinateGadgetsComparer: IComparer<GadgetBase>
	{

		#region IComparer<GadgetBase> Members

		public int Compare(GadgetBase x, GadgetBase y)
		{
			if (x.Geometry.X < y.Geometry.X)
				return -1;
			else
				return 1;			
		}

		#endregion
	}
	
	class RightBoundXcoordinateGadgetsComparer: IComparer<GadgetBase>
	{

		#region IComparer<GadgetBase> Members

		public int Compare(GadgetBase x, GadgetBase y)
		{
			if ((x.Geometry.X + x.Geometry.Width) < (y.Geometry.X + y.Geometry.Width))
				return -1;
			else
				return 1;			
		}

		#endregion
	}
}
