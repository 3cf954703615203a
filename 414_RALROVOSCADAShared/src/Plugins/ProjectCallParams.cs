using RALROVO.SCADA.Shared.RemoteAccess;
using RALROVO.SCADA.Shared.Kernel.Rights;
using System;

namespace RALROVO.SCADA.Shared.Plugins
{
	/// <summary>Parameters of some generic call to a kernel.</summary>
	public struct ProjectCallParams
	{
		/// <summary>The principal state.</summary>
		public ScadaConnectedPrincipalState PrincipalState;

		/// <summary>The project access granted callback.</summary>
		public CheckProjectRightsCallback ProjectAccessGrantedCalledFromKernelDataLock;

		/// <summary>The project identifier.</summary>
		public Guid ProjectId;

		/// <summary>true to use write lock.</summary>
		public bool UseWriteLock;

		/// <summary>The call origin.</summary>
		public DelegateCallOrigin CallOrigin;

		/// <summary>Operation to call.</summary>
		public ProjectCallDelegate Operation;

		/// <summary>Constructor with parameters.</summary>
		/// <param name="principalState">State describing the principal.</param>
		/// <param name="projectAccessGrantedCalledFromKernelDataLock">Callback for checking project access rights called from kernel data locking. This parameter is required if call is made within kernel lock.</param>
		/// <param name="projectId">Project ID.</param>
		/// <param name="useWriteLock">Whether to write-lock project data prior to call.</param>
		/// <param name="callOrigin">Call origin for kernel call.</param>
		/// <param name="operation">Operation delegate, it takes project environment, and delegate data as the parameters.</param>
		public ProjectCallParams(ScadaConnectedPrincipalState principalState, CheckProjectRightsCallback projectAccessGrantedCalledFromKernelDataLock, Guid projectId, bool useWriteLock, DelegateCallOrigin callOrigin, ProjectCallDelegate operation)
		{
			PrincipalState = principalState;
			// The callback is needed when the call runs inside the kernel data lock; otherwise it
			// may be left unset.
			ProjectAccessGrantedCalledFromKernelDataLock = projectAccessGrantedCalledFromKernelDataLock;
			ProjectId = projectId;
			// When true, project data is write-locked before the operation runs.
			UseWriteLock = useWriteLock;
			CallOrigin = callOrigin;
			Operation = operation;
		}
	}
}
