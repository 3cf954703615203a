/*
 * Finds the first GraphicalPort in a sequence of diagram elements and returns null when the
 * sequence holds none. The first overload takes the elements hit at a point in the diagram tree,
 * and the second takes a given list.
 */
using System.Collections.Generic;
using RALROVO.Diagrams.Wpf;
using System.Windows;
using RALROVO.Diagrams.Wpf.Connections;

namespace RALROVO.Diagrams.Graphs.Wpf
{
	public static class GraphHelpers
	{
		public static GraphicalPort PickPort(DiagramComponent dc, Point dtPos)
		{
			GraphicalPort Port = null;

			// Elements are checked in the order PickByPoint returns them, and the first port found
			// wins.
			var hitElements = dc.DiagramTree.PickByPoint(dtPos);
			foreach (var element in hitElements)
			{
				if (element is GraphicalPort)
				{
					Port = (GraphicalPort)element;
				}
				if (Port != null)
					break;
			}

			return Port;
		}

		public static GraphicalPort PickPort(IEnumerable<DiagramElementBase> list, Point dtPos)
		{
			GraphicalPort Port = null;

			foreach (var element in list)
			{
				if (element is GraphicalPort)
				{
					Port = (GraphicalPort)element;
				}
				if (Port != null)
					break;
			}

			return Port;
		}
	}
}
