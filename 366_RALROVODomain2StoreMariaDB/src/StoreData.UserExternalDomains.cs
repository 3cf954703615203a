/*
 * Returns, for one user, the role held in every domain other than the user's own home domain,
 * keyed by domain Guid. It reads the user's domain-role rows and the user's own row, both filtered
 * by the user Guid. It then drops the role rows whose DomainId equals the user's DomainId. The
 * work runs inside a statistics operator and a Start/Stop timing pair keyed by the diagnostic id.
 * A MySqlException is rethrown as a DomainException of type STORE_ERROR.
 */
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Audit;
using static RALROVO.Domain2.Shared.DataModel.DomainInfoRole;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Store.MariaDB.DbTableCache;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace RALROVO.Domain2.Store.MariaDB
{
internal partial class StoreData : I_DS_API_InternalStore
{
    public async Task<Dictionary<Guid, DomainInfoRoleKeys_Role>> GetUserExternalDomainsFromRoleAsync(Guid userGuid, string transactionName, AuditMessageCtx auditMessageCtx)
    {
        using (var statOp = new StoreStatisticsOperator_MariaDbCacheLayerCall(transactionName, "GetUserExternalDomains", auditMessageCtx))
        {
            try
            {
                TimePerformanceVer2.GetInstance.Start(
                    auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId,
                    "StoreMariaDB.GetUserExternalDomains"
                );

                Dictionary<Guid, DomainInfoRoleKeys_Role> dict = new Dictionary<Guid, DomainInfoRoleKeys_Role>();
                // Both reads are awaited one after the other, and both filter only on the user
                // Guid.
                List<TableData_TDomainUserRole> rUserInDomainsRoles = await m_Table_TDomainUserRole.GetData_TryGetTransaction(transactionName, auditMessageCtx, x => x.User == userGuid);
                List<TableData_TUser> ret = await m_Table_TUser.GetData_TryGetTransaction(transactionName, auditMessageCtx, x => x.Guid == userGuid);

                // Exactly one user row is required: zero rows, or more than one, falls to the else
                // branch and throws.
                if (ret.Count == 1)
                {
                    uint userDomainId = ret[0].DomainId;
                    // Rows are filtered on the numeric DomainId, but the result is keyed by the
                    // row's Domain Guid. For example, with home DomainId 5 and role rows for
                    // DomainIds 5 and 7, only the row for 7 is added.
                    foreach (var dataTDomainUserRole in rUserInDomainsRoles.Where(x => !(x.DomainId == userDomainId)))
                    {
                        // Dictionary.Add throws ArgumentException if two rows share a Domain.
                        // Neither catch handles that type, so it propagates unchanged.
                        dict.Add(dataTDomainUserRole.Domain, dataTDomainUserRole.Role);
                    }

                    return dict;
                }
                else
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, "GetUserExternalDomainsFromRoleAsync: Inconsistency ERROR, user not found for Id = " + userGuid.ToString());
                }
            }
            catch (DomainException e)
            {
                throw e;
            }
            catch (MySqlException e)
            {
                throw new DomainException(DomainExceptionType.STORE_ERROR, e);
            }
            finally
            {
                // Runs on success and on every throw, with the same id and label as Start, so each
                // timing started is stopped.
                TimePerformanceVer2.GetInstance.Stop(
                    auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId,
                    "StoreMariaDB.GetUserExternalDomains"
                );
            }
        }
    }
}
}
