/*
 * Declares what a cached table or view must offer: registering and unregistering named
 * transactions, forcing a data refresh, linking views built on a table, and loading its current
 * data. Each call carries an audit context.
 */
using RALROVO.Domain2.Shared.Audit;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Store.MariaDB.DbTableCache
{
	internal interface IDbTableBase
	{
		/// <summary>
		/// The list parameter defaults to null and carries tables already visited, so propagation
		/// through views can detect cycles.
		/// </summary>
		void RegisterTransaction(string transaction, AuditMessageCtx auditMessageCtx, bool passToViewsOfTable = true, List<IDbTableBase> passedTablesForRecursionCheck = null);
		void UnregisterTransaction(string transaction, AuditMessageCtx auditMessageCtx, List<IDbTableBase> passedTablesForRecursionCheck = null);
		void EnforceFlagForDataRefresh(AuditMessageCtx auditMessageCtx, List<IDbTableBase> passedTablesForRecursionCheck = null);
		void RegisterTransactionOrEnforceDataRefresh(string transaction, AuditMessageCtx auditMessageCtx, bool passToViewsOfTable = true);
		/// <summary>
		/// Links a view to this table, so view-bound operations can reach it.
		/// </summary>
		void RegisterViewAboveTable(IDbTableBase view);
		Task InitCurrentData(AuditMessageCtx auditMessageCtx);
	}
}
