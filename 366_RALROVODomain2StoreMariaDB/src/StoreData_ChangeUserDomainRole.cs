/*
 * Changes the role a user holds in one domain by updating the matching row of t_domain_user_role.
 * The update runs inside the named transaction when one is set, and otherwise on a connection that
 * this call opens and then closes. Store statistics and the performance timer wrap the whole call.
 * A successful update is reported to the t_domain_user_role table cache, and any MySqlException is
 * rethrown as a STORE_ERROR DomainException.
 */
using System;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DebugDiagnostic;

namespace RALROVO.Domain2.Store.MariaDB
{
    internal partial class StoreData
    {
        #region Public methods

        public async Task ChangeUserDomainRoleAsync(UserInfoBase userInfoBase,
            DomainInfoRole domainInfoRole, String transactionName, AuditMessageCtx auditMessageCtx)
        {
            Boolean isTransactionSet = false;
            MySql.Data.MySqlClient.MySqlConnection conn = null;
            MySql.Data.MySqlClient.MySqlTransaction tran = null;
            using (new StoreStatisticsOperator_BothCallTogether(transactionName,
            "ChangeUserDomainRole", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.ChangeUserDomainRole");
                try
                {
                    // The flag is read before GetConn so that the finally block knows whether this
                    // call owns the connection. It starts as false, so if this line throws, conn
                    // is still null and nothing is closed.
                    isTransactionSet = IsTransactionSet(transactionName);
                    (conn, tran) = GetConn(transactionName);
                    // These checks run after GetConn, so a failed check still passes through the
                    // finally block, which closes a connection opened for this call.
                    if (domainInfoRole.DomainInfo == null || !domainInfoRole.DomainInfo.Guid.HasValue ||
                        !userInfoBase.Guid.HasValue || !domainInfoRole.Role.HasValue)
                        throw new DomainException(DomainExceptionType.STORE_ERROR,
                            "Input data in domainInfoRole and userInfoBase can't be null");
                    using (MySql.Data.MySqlClient.MySqlCommand cmd =
                        new MySql.Data.MySqlClient.MySqlCommand("update t_domain_user_role set Role = @Role where User = @User and Domain = @Domain",
                        conn, tran))
                    {
                        // Guids are bound in their Guid.ToByteArray binary form. Parameters are
                        // matched to the SQL by name, so the order of these calls does not matter.
                        cmd.Parameters.AddWithValue("@Domain", domainInfoRole.DomainInfo.Guid.Value.ToByteArray());
                        cmd.Parameters.AddWithValue("@User", userInfoBase.Guid.Value.ToByteArray());
                        // The role value is stored as an unsigned integer.
                        cmd.Parameters.AddWithValue("@Role", (UInt32)domainInfoRole.Role.Value);
                        // Exactly one row must change. If no row exists for this user and domain,
                        // the result is zero rows and a STORE_ERROR is thrown.
                        if (await cmd.ExecuteNonQueryAsync().ConfigureAwait(false) != 1)
                            throw new DomainException(DomainExceptionType.STORE_ERROR,
                                "Update operation didn't affect no one row");
                    }
                    // The cache is only notified after the row was updated. A failed update skips
                    // this line and goes straight to the catch blocks.
                    m_Table_TDomainUserRole.RegisterTransactionOrEnforceDataRefresh(transactionName, auditMessageCtx, true);
                }
                catch (DomainException dex)
                {
                    throw dex;
                }
                catch (MySql.Data.MySqlClient.MySqlException myex)
                {
                    // MySQL errors are wrapped, so callers only ever catch DomainException from
                    // this method.
                    throw new DomainException(DomainExceptionType.STORE_ERROR, myex);
                }
                finally
                {
                    // Only a connection this call opened is closed. A connection that belongs to a
                    // caller's transaction stays open for that caller's later commands and commit.
                    if (!isTransactionSet && conn != null)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "StoreMariaDB.ChangeUserDomainRole");
                }
            }
        }
        #endregion
    }
}
