/*
 * Holds the per-connection state of one principal: its admin and impersonator flags, its effective
 * rights, and the filter that hides parts of the configuration tree. It also holds the objects
 * built from these for later queries: an acceleration table of the alarm points this principal may
 * view, and separate change trackers for alarm states and for metadata. Everything is set in the
 * constructor and only exposed through read-only properties afterwards.
 */
using System.Collections.Generic;
using RALROVO.AlarmServer.Shared;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.AlarmServer.Shared.Definition;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Access.Control;
using RALROVO.Core.Access.Server;
using RALROVO.Core.Persistence.Storage;

namespace RALROVO.AlarmServer
{
	/// <summary>
	/// Stav navazaneho spojeni s principalem.
	/// </summary>
	class AlarmServerConnectedPrincipalState : ConnectedPrincipalState
	{
		private bool m_IsServerAdmin;
		private bool m_IsServerImpersonator;
		private EffectiveRightsTable m_RightsTable;
		private ServerImplementation.ConfigurationTreeBranchExclusionFilter m_ExclusionFilter;
		private AlarmPointsAccelTable m_AccelTable;
		private ChangedStatesTracker<AlarmRecord> m_ChangedAlarmStatesTracker;
		private ChangedStatesTracker<MetadataChangeItem> m_ChangedMetadataTracker;

		#region Construction, destruction

		/// <summary>
		/// Konstruktor.
		/// </summary>
		public AlarmServerConnectedPrincipalState(PrincipalBase principal, ConnectedPrincipalKey principalKey, IEnumerable<AlarmPoint> allAlarmPoints, bool isServerAdmin, bool isServerImpersonator,
			EffectiveRightsTable rights, ServerImplementation.ConfigurationTreeBranchExclusionFilter exclusionFilter, System.Guid revisionGuid)
			: base(principal, principalKey, revisionGuid)
		{
			m_Principal = principal;
			m_IsServerAdmin = isServerAdmin;
			m_IsServerImpersonator = isServerImpersonator;
			m_RightsTable = rights;
			m_ExclusionFilter = exclusionFilter;
			// The table is filtered once against the rights passed in, so it stays tied to this
			// state's rights table.
			m_AccelTable = new AlarmPointsAccelTable(allAlarmPoints, rights);
			// Each connected state gets its own empty trackers, so change tracking is not shared
			// between principals.
			m_ChangedAlarmStatesTracker = new ChangedStatesTracker<AlarmRecord>();
			m_ChangedMetadataTracker = new ChangedStatesTracker<MetadataChangeItem>();
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Server admin?
		/// </summary>
		public bool IsServerAdmin
		{
			get { return m_IsServerAdmin; }
		}

		/// <summary>
		/// Server impersonator?
		/// </summary>
		public bool IsServerImpersonator
		{
			get { return m_IsServerImpersonator; }
		}

		/// <summary>
		/// Opravneni.
		/// </summary>
		public EffectiveRightsTable RightsTable
		{
			get { return m_RightsTable; }
		}

		/// <summary>
		/// Vrati informace o tom, co pro aktualiti spojeni ma byt zastineno, z pohledu konfigurace.
		/// </summary>
		internal ServerImplementation.ConfigurationTreeBranchExclusionFilter ExclusionFilter
		{
			get { return m_ExclusionFilter; }
		}

		/// <summary>
		/// Paged queries over the view-allowed alarm points use this table.
		/// </summary>
		internal AlarmPointsAccelTable AccelTable
		{
			get { return m_AccelTable; }
		}

		/// <summary>
		/// Tracks alarm record changes for this connection only.
		/// </summary>
		internal ChangedStatesTracker<AlarmRecord> ChangedAlarmStatesTracker
		{
			get { return m_ChangedAlarmStatesTracker; }
		}

		/// <summary>
		/// Tracks metadata changes separately from alarm states.
		/// </summary>
		internal ChangedStatesTracker<MetadataChangeItem> ChangedMetadataTracker
		{
			get { return m_ChangedMetadataTracker; }
		}
		#endregion
	}
}
