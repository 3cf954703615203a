using System.Windows.Automation.Peers;

namespace RALROVO.Diagrams.Wpf
{
    /// <summary>The automation peer of a diagram element, under the name given. Written from its callers (285's ports).</summary>
    public class DiagramElementAutomationPeer : FrameworkElementAutomationPeer
    {
        private readonly string m_Name;

        public DiagramElementAutomationPeer(DiagramElementBase owner, string name) : base(owner)
        {
            m_Name = name;
        }

        protected override string GetClassNameCore()
        {
            return Owner.GetType().Name;
        }

        protected override string GetNameCore()
        {
            return m_Name ?? base.GetNameCore();
        }
    }
}
