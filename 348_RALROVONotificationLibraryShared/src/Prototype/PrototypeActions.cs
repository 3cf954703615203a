/*
 * Prototype definition whose payload is an Actions object; Copy yields a definition with the same
 * id, name, version and dates but with its own copy of the actions.
 */
using RALROVO.NotificationLibrary.Shared.Action;
using RALROVO.NotificationLibrary.Shared.Data.Persistence;
using RALROVO.NotificationLibrary.Shared.Prototype;

namespace RALROVO.NotificationLibrary.Shared.Prototype {
    public class PrototypeActions : PrototypeDefinition<Actions>
    {
        private Actions m_Actions;


        public override string PrototypeType {
            get { return Actions.PrototypeType; }
        }

        public override Actions PrototypeObject {
            get { return m_Actions; }
            set { m_Actions = value; }
        }

        public override PrototypeDefinition<Actions> Copy() {
            PrototypeDefinition<Actions> ret = (PrototypeDefinition<Actions>)this.MemberwiseClone();
            // MemberwiseClone left m_Actions shared with the source, so it is replaced by a copy;
            // a null PrototypeObject makes this call throw.
            ret.PrototypeObject = this.m_Actions.Copy();
            return ret;
        }
    }
}
