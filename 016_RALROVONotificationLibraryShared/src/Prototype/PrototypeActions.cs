/*
 * Prototype definition whose content is an Actions object.
 */
using RALROVO.NotificationLibrary.Shared.Action;
using RALROVO.NotificationLibrary.Shared.Condition;

namespace RALROVO.NotificationLibrary.Shared.Prototype
{
    public class PrototypeActions : PrototypeDefinition<Actions>
    {
        private Actions m_Actions;

        public override string PrototypeType =>
            Actions.PrototypeType;

        public override Actions PrototypeObject
        {
            get => m_Actions;
            set => m_Actions = value;
        }

        /// <summary>
        /// MemberwiseClone copies the id, name, version and dates. The Actions object is then
        /// replaced by its own Copy, so the clone never shares it with this definition.
        /// PrototypeObject must be set.
        /// </summary>
        public override PrototypeDefinition<Actions> Copy()
        {
            PrototypeDefinition<Actions> copy =
               (PrototypeDefinition<Actions>)MemberwiseClone();

            copy.PrototypeObject =
                this.m_Actions.Copy();

            return copy;
        }
    }
}
