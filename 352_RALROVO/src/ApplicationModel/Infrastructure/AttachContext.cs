using System.Diagnostics;
using System.Linq;

namespace RALROVO.ApplicationModel.Infrastructure
{
    /// <summary>
    /// Marks a property set made from a view (the property grid) while current: the change is
    /// attached to the target's document as the user's edit (it opens with the command and change
    /// contexts of the edit).
    /// </summary>
    [DebuggerDisplay("attach, act = {m_ActivationCount}")]
    public class AttachContext : ActivityContextBase
    {
        public static AttachContext Current
        {
            get { return ActivityContext.Current.OfType<AttachContext>().FirstOrDefault(); }
        }

        public override bool ExtendsLifetime
        {
            get { return false; }
        }

        protected override void DisposeCore()
        {
        }

        public override string ToString()
        {
            return $"attach, act = {m_ActivationCount}";
        }
    }
}
