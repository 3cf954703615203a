/*
 * Prototype definition whose content is a Graph, which Graph.UpdateInstanceFromPrototype reads
 * through PrototypeObject.
 */
using RALROVO.NotificationLibrary.Shared.Action;
using RALROVO.NotificationLibrary.Shared.Data;

namespace RALROVO.NotificationLibrary.Shared.Prototype
{
    public class PrototypeGraph : PrototypeDefinition<Graph>
    {
        private Graph m_Graph;

        public override string PrototypeType =>
            Graph.PrototypeType;

        public override Graph PrototypeObject
        {
            get => m_Graph;
            set => m_Graph = value;
        }

        /// <summary>
        /// Clones the metadata shallowly, then replaces the graph with a JSON deep copy, so changes
        /// to either never reach the other.
        /// </summary>
        public override PrototypeDefinition<Graph> Copy()
        {
            PrototypeDefinition<Graph> copy =
               (PrototypeDefinition<Graph>)MemberwiseClone();

            copy.PrototypeObject =
                this.m_Graph.Copy();

            return copy;
        }
    }
}
