using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Domain2.Store.Cache;
namespace RALROVO.Domain2.Store
{
    // Moved out of Store.User.cs and left out of the build: a copy of GetUserExternalDomainsAsync that only
    // hands the call to a store method the store interface lacks; DomainManager.Store.GetUserExternalDomains.cs holds
    // the one built, on the interface's GetUserExternalDomainsFromRoleAsync
    public partial class Store
    {
        public async Task<List<DomainInfoRole>> GetUserExternalDomainsAsync(UserInfoBase user, bool returnAllDomainsWhenSysAdminPermission, string transactionName, Shared.Audit.AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "GetUserExternalDomains", auditMessageCtx))
            {
                RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetUserExternalDomains");
                try
                {
                    return await StoreProvider.GetProvider().GetStore().GetUserExternalDomainsAsync(user, returnAllDomainsWhenSysAdminPermission, transactionName, auditMessageCtx);
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    // This read reports failures with its own exception type instead of the
                    // generic internal store error.
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetUserExternalDomains");
                }
            }
        }
    }
}
