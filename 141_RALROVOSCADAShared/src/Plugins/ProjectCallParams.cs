/*
 * Groups what a project-scoped operation needs in one value: the connected principal, a rights
 * check callback, the project Guid, whether to take a write lock, the call origin and the
 * operation delegate. The constructor copies each argument into the field of the same meaning.
 */
using RALROVO.SCADA.Shared.Kernel.Rights;
using RALROVO.SCADA.Shared.RemoteAccess;
using System;

namespace RALROVO.SCADA.Shared.Plugins
{
    public struct ProjectCallParams
    {
        public ScadaConnectedPrincipalState PrincipalState;
        public CheckProjectRightsCallback ProjectAccessGrantedCalledFromKernelDataLock;
        public Guid ProjectId;
        public bool UseWriteLock;
        public DelegateCallOrigin CallOrigin;
        public ProjectCallDelegate Operation;
        public ProjectCallParams(ScadaConnectedPrincipalState principalState, CheckProjectRightsCallback projectAccessGrantedCalledFromKernelDataLock, Guid projectId, bool useWriteLock, DelegateCallOrigin callOrigin, ProjectCallDelegate operation)
        {
            PrincipalState = principalState;
            ProjectAccessGrantedCalledFromKernelDataLock = projectAccessGrantedCalledFromKernelDataLock;
            ProjectId = projectId;
            UseWriteLock = useWriteLock;
            CallOrigin = callOrigin;
            Operation = operation;
        }
    }
}
