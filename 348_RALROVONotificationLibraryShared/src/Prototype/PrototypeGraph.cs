/*
 * Prototype definition carrying a Graph; it copies like the Actions variant and prints the graph's
 * id and name with its prototype id and name.
 */
using RALROVO.NotificationLibrary.Shared.Data;
using RALROVO.NotificationLibrary.Shared.Data.Persistence;
using RALROVO.NotificationLibrary.Shared.Prototype;

namespace RALROVO.NotificationLibrary.Shared.Prototype {
    public class PrototypeGraph : PrototypeDefinition<Graph> {
        private Graph m_Graph;


        public override string PrototypeType {
            get { return Graph.PrototypeType; }
        }

        public override Graph PrototypeObject {
            get { return m_Graph; }
            set { m_Graph = value; }
        }

        public override PrototypeDefinition<Graph> Copy() {
            PrototypeDefinition<Graph> ret = (PrototypeDefinition<Graph>)this.MemberwiseClone();
            // Replaces the graph reference shared by MemberwiseClone with the graph's own copy.
            ret.PrototypeObject = this.m_Graph.Copy();
            return ret;
        }
        public override string ToString() {
            // Null-conditional access lets an unset graph print as "Id:: (ProtId::)" instead of
            // throwing.
            return $"Id:{m_Graph?.Id}:{m_Graph?.Name} (ProtId:{m_Graph?.PrototypeId}:{m_Graph?.PrototypeName})";
        }
    }
}
