/*
 * Automation peer for a GraphicalLink that reports the owner's runtime type name as its class name
 * and the link's Bounds as its bounding rectangle. When a name was given to the constructor it is
 * used as the name; otherwise the base name is used.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using RALROVO.Diagrams;
using System.IO;
using Path = System.IO.Path;


namespace RALROVO.Diagrams.Graphs.Wpf
{
	public class GraphicalLinkAutomationPeer : FrameworkElementAutomationPeer
	{
		private string m_AutomationNameOverride;
		public GraphicalLinkAutomationPeer(GraphicalLink owner, string automationNameOverride = null) : base(owner)
		{
			m_AutomationNameOverride = automationNameOverride;
		}

		protected override string GetClassNameCore()
		{
			return Owner.GetType().Name;
		}

		protected override Rect GetBoundingRectangleCore()
		{
			var owner = Owner as GraphicalLink;

			if (owner != null)
			{
				return owner.Bounds;
			}

			// An owner that is not a GraphicalLink gives an empty default rectangle.
			return default(Rect);
		}

		protected override string GetNameCore()
		{
			// Only a null override falls back to the base name.
			if (m_AutomationNameOverride != null)
				return m_AutomationNameOverride;

			return base.GetNameCore();
		}
	}
}
