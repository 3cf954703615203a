/*
 * One audit entry: the outcome as a DomainException, the key-value data before and after a change,
 * a message, request-start and response-end flags, and the call context it belongs to.
 */
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using System.Collections.Generic;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;

namespace RALROVO.Domain2.Shared.Audit
{
    public class AuditMessage
    {
        public DomainException OperationResult { get; set; }

        public List<IKVData> Orig { get; set; }
        public List<IKVData> Changed { get; set; }

        public string Message { get; set; }

        public AuditMessageCtx AuditMessageCtx { get; private set; }

        public bool Is_START_RECEIVE_REQUEST { get; set; }
        public bool Is_FINISH_SEND_RESPONSE { get; set; }

        public AuditMessage(AuditMessageCtx auditMessageCtx)
        {
            // Both lists start empty so callers can add entries without a null check.
            Orig = new List<IKVData>();
            Changed = new List<IKVData>();
            AuditMessageCtx = auditMessageCtx;
        }
    }
}
