/*
 * Holds the origin and target ports of a link. Both setters pass their backing field by reference,
 * together with the property name, to the inherited DoPropertyChange.
 */
using RALROVO.Core.Utility;


namespace RALROVO.Diagrams.Graphs
{
    public class LogicalLinkModel<P> : PropertyChangedNotifierBase, ILogicalLinkModel<P> where P : ILogicalPortModel
    {
        private P m_From;
        private P m_To;

        public P From 
        { 
            get { return m_From; }
            set  {  DoPropertyChange(ref m_From, nameof(From), value); }
        }

        public P To
        {
            get { return m_To; }
            set { DoPropertyChange(ref m_To, nameof(To), value); }
        }
    }
}
