/*
 * Sink for audit records, one WriteAudit call per record.
 */
namespace RALROVO.NotificationLibrary.Shared.Event
{
    public interface IAudit
    {
        void WriteAudit(AuditRecord auditRecord);
    }
}
