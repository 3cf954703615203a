/*
 * Declares a disposable audit sink that writes AuditRecord values either synchronously or
 * asynchronously. It also declares the categories of audited core and runtime events, and the keys
 * for audit detail items such as graph, group, recipients, result code and user data.
 */
using System;
using Microsoft.Extensions.Logging;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data;
using System.Threading.Tasks;

namespace RALROVO.NotificationLibrary.Shared.Event
{
    public interface IAudit : IDisposable
    {
        void WriteAudit(AuditRecord auditRecord);
        Task WriteAuditAsync(AuditRecord auditRecord);
    }

    public enum LibraryCoreAuditCategory
    {
        CoreRuntime_Graph,
        CoreRuntime_Sms,
        CoreRuntime_Mail,
        CoreRuntime_Push,
        Core_Group,
        Core_Graph,
        Core_Implementation
    }

    public enum LibraryCoreAuditDeailItemKey
    {
        controllerType,
        incidents,
        incidentsSourceActual,
        incidentsSourceOld,
        incidentsSourceAdded,
        incidentsSourceRemoved,
        incidentsSourceLastoper,
        graphId,
        groupId,
        messageType,
        recipients,
        resultCode,
        resultMessage,
        userFullName,
        userId,
        userPhone
    }
}
