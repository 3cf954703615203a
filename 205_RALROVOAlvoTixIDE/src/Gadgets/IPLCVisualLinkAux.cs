/*
 * Extra link operations: creating junction ports near a position or inserting given ones,
 * highlighting a link or its whole group, and setting the highlight pen along with a refresh of
 * the link's appearance.
 */
using System.Drawing;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
	public interface IPLCVisualLinkAux
	{
		PLCJunctionPort CreateJunctionOnLink(PointF pos, float maxDelta);

		bool InsertJunctionOnLink(PLCJunctionPort port);

		PLCJunctionPort CreateJunctionOnLinkGroup(PointF pos, float maxDelta);

		void SetGroupHightlight(bool highlighted);

		bool Highlight { get; set; }

		Pen HighlightPen { get; set; }

		float HighlightPenWidth { get; set; }

		void UpdateLinkVisualAppearance(bool tr);
	}
}
