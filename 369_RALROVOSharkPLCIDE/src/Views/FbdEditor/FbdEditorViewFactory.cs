/*
 * Builds view models for FBD graph elements and ladder elements, giving each the owning FbdEditor
 * as its parent setter. After a graph's views change, it reassigns WPF z-order. The z indices come
 * from one running counter, so links sit below nodes and ports sit just above their node.
 * GraphicalObject children of the graph layer go on top.
 */
using RALROVO.ApplicationModel;
using RALROVO.Diagrams.Graphs;
using RALROVO.Diagrams.Graphs.Wpf;
using RALROVO.Diagrams.Wpf;
using System.Linq;
using System.Windows.Controls;

namespace RALROVO.SharkPLC.IDE.Views.FbdEditor
{
	public class FbdEditorViewFactory : GraphViewFactory
	{
		private FbdEditor m_Parent;

		public FbdEditorViewFactory(FbdEditor parent)
		{
			m_Parent = parent;
		}

		public IViewModel GetAbstractViewFor(LadderElement element)
		{
			LadderElementView view = new LadderElementView(element)
			{
				ParentInfo =
				{
					ParentSetter = m_Parent
				}
			};
			view.InitializeParentLookup();
			return view;
		}

		public override IViewModel GetAbstractGraphViewFor(object model)
		{
			IViewModel abstractGraphViewFor = base.GetAbstractGraphViewFor(model);
			IChild<object> child = abstractGraphViewFor as IChild<object>;
			if (child != null)
			{
				// Only views implementing IChild<object> get the editor as parent; any other view
				// is returned unchanged.
				child.ParentInfo.ParentSetter = m_Parent;
			}
			return abstractGraphViewFor;
		}

		/// <summary>
		/// Link ile Node'larin Z order'larinin duzgun olmasi icin kucuk degisiklik yapildi
		/// </summary>
		public override void OnViewsChanged(Graph graph)
		{
			int zIndex = 0;

			foreach (ILogicalLinkModel link in graph.UnderlayGraph.Links)
			{
				DiagramElementBase view = graph.GetViewFor(link);

				if (view != null)
				{
					// Links take the lowest indices, counting up from 0.
					Panel.SetZIndex(view, zIndex++);
				}
			}

			// Ladder orderdan dolayi en ustte olanlar dogru goruntulenebilmesi icin custom'lestirildi
			// Ladder'a gore yeni degeri atandi
			foreach (ILogicalNodeModel node in graph.UnderlayGraph.Nodes.ToArray().OrderBy(m =>
			{
				//Ladder type gore ozellik atanmasi
				LadderType ladder = FbdEditorProperties.Ladder.Get(m);

				// OrderBy is stable. Right nodes (-1) are drawn lowest, then None, then Left nodes
				// on top. For example, with two links, a Right node gets 2, and a Left node with
				// one port gets 3 and its port gets 4.
				if (ladder == LadderType.Left)
					return 1;

				if (ladder == LadderType.Right)
					return -1;

				return 0;
			}))
			{
				DiagramElementBase view = graph.GetViewFor(node);

				if (view != null)
				{
					Panel.SetZIndex(view, zIndex++);

					foreach (ILogicalPortModel port in node.Ports)
					{
						DiagramElementBase portView = graph.GetViewFor(port);

						if (portView != null)
						{
							Panel.SetZIndex(portView, zIndex++);
						}
					}
				}
			}

			// ToArray takes a snapshot of the children before they are given indices above every
			// node and port.
			foreach (GraphicalObject obj in graph.GraphLayer.Children.OfType<GraphicalObject>().ToArray())
			{
				Panel.SetZIndex(obj, zIndex++);
			}
		}
	}
}
