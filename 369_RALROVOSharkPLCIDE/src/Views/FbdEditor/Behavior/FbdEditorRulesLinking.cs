/*
 * Supplies three pluggable strategies for the FBD linking tools: a link color, a port picked near
 * the pointer, and a yes/no check for connecting two ports. The color comes from an active relink
 * or finish-linking gesture when there is one, and otherwise from port compatibility. Coloring and
 * validation both use IsValidToConnect, so a green link between two ports matches what validation
 * allows.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using RALROVO.Diagrams.Wpf;
using RALROVO.Diagrams.Graphs;
using RALROVO.Diagrams.Graphs.Wpf;
using RALROVO.Core.Extensions;
using RALROVO.Diagrams.Wpf.Tools;
using RALROVO.SharkPLC.IDE.Views.FbdEditor.Tools;

namespace RALROVO.SharkPLC.IDE.Views.FbdEditor.Behavior
{
	public static class FbdEditorRulesLinking
	{
		/// <summary>
		/// Determines the contextual coloring of links in graph depending on the relink operations going on.
		/// </summary>
		public static readonly Func<ILogicalPortModel, ILogicalPortModel, ToolEnvironmentBase, Brush> ColoringStrategy = (from, to, environment) =>
		{
			if(environment.ManipulatorStack != null)
			{
				// A relink gesture on the manipulator stack takes precedence and supplies its own
				// coloring, and a finish-linking gesture shows green.
				RelinkGesture relinkGesture = environment.ManipulatorStack.Where(x => x is RelinkGesture).FirstOrDefault() as RelinkGesture;
				if(relinkGesture != null)
				{
					return relinkGesture.ColoringStrategy(from, to);
				}
				if(environment.ManipulatorStack.Where(x => x is FinishLinkingGesture).FirstOrDefault() is FinishLinkingGesture)
				{
					return Brushes.LightGreen;
				}
			}
			if(from != null && to != null)
			{
				if(from.IsValidToConnect(to))
				{
					return Brushes.LightGreen;
				}
				return Brushes.Red;
			}
			else if(from != null && from.IsValidToBeConnected())
			{
				return Brushes.Red;
			}
			// Orange is the fallback when the source is null, or when there is no target and the
			// source is not valid to be connected.
			return new SolidColorBrush(Color.FromRgb(0xFF, 0xAA, 0x00));
		};

		/// <summary>
		/// Determines port selection area extent.
		/// </summary>
		public static readonly Func<IEnumerable<FrameworkElement>, Point, double, ILogicalPortModel> PortPickingStrategy = (elements, dtPosition, distanceThreshold) =>
		{
			GraphicalPort result = null;
			distanceThreshold = Math.Max(0, distanceThreshold);
			// Elements are scanned in order, and the scan stops at the first node or object, so a
			// port listed after one is never picked.
			foreach(FrameworkElement element in elements)
			{
				if(element is GraphicalObject)
				{
					break;
				}
				if(element is GraphicalNode)
				{
					break;
				}
				if(element is GraphicalPort)
				{
					result = (GraphicalPort)element;
				}
				if(result != null)
				{
					Transform renderTransform = result.RenderTransform;
					Vector diff = dtPosition - renderTransform.Transform(result.SnapPointCenter);
					Vector dzRatio = TransformationsHelper.GetDiagramZoomRatio(result.DiagramComponent);
					// The threshold scales with the zoom ratio, so a threshold of 10 at ratio 2
					// accepts a snap center less than 20 units from the pointer.
					if(diff.Length < distanceThreshold * dzRatio.X)
					{
						break;
					}
					// A port that is too far away is dropped, and the scan moves on to the next
					// element.
					result = null;
				}
			}
			return result != null ? result.WrappedModel : null;
		};

		/// <summary>
		/// Allows or forbids relinking-creation when considering a pair formed by an output port and an input port.
		/// </summary>
		public static readonly Func<ILogicalPortModel, ILogicalPortModel, bool> ValidationStrategy = (from, to) => from != null && to != null && from.IsValidToConnect(to);
	}
}
