/*
 * Ties an action name and an execution time to the IPendingActionManager that decides how long the
 * action stays pending. The fields are internal, so other code in the assembly reads them
 * directly.
 */
using System;

namespace RALROVO.SCADA.Shared.Data
{
    public class PendingActionDescriptor
    {
        internal string m_ActionName;
        internal DateTime m_ExecutionTime;
        internal IPendingActionManager m_PendingActionManager;

        public PendingActionDescriptor(string actionName, DateTime executionTime, IPendingActionManager pendingActionManager)
        {
            // A manager is required and a null one throws at construction, while the name is not
            // checked.
            if (pendingActionManager == null)
                throw new ArgumentNullException(nameof(pendingActionManager));
            m_PendingActionManager = pendingActionManager;
            m_ActionName = actionName;
            m_ExecutionTime = executionTime;
        }
    }
}
