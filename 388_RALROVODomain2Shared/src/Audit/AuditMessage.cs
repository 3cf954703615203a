using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using System.Collections.Generic;
using System.Threading;

namespace RALROVO.Domain2.Shared.Audit
{
    /// <summary>
    /// Auditni zprava, zaznam o uskutecnene nebo pripravovane operaci v systemu
    /// </summary>
    public class AuditMessageCtx
    {
        /// <summary>
        /// User who started the operation.
        /// </summary>
        public UserInfoBase AuthUser { get; set; }

        /// <summary>
        /// ID externy systemu
        /// </summary>
        public uint? App { get; private set; }

        /// <summary>
        /// Platna pro objekty, nad ktere se operace vaze
        /// </summary>
        public PermissionDataKeys.PermissionContext? PermCtx { get; private set; }

        /// <summary>
        /// Prava, ktera je pro operaci potreba
        /// </summary>
        public PermissionDataKeys.PermissionTypes? PermType { get; set; }

        /// <summary>
        /// message
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// ThreadID_CallIdentifier je idenfikator zpravy pouzity v systemu pro rozliseni jednotlivych zprav v ramci jednoho threadu
        /// </summary>
        public string Id { get; private set; }       

        public AuditMessageCtx(uint? app, PermissionDataKeys.PermissionContext? permCtx, string callIdentifier)
        {
            // The id is "<managed thread id>_<callIdentifier>", so ids are unique only within one
            // thread.
            Id = string.Format("{0}_{1}", Thread.CurrentThread.ManagedThreadId, callIdentifier);                               
            App = app;
            PermCtx = permCtx;
        }
    }

    /// <summary>
    /// Auditni zprava, zaznam o uskutecnene nebo pripravovane operaci v systemu
    /// </summary>
    public class AuditMessage
    {
        /// <summary>
        /// Result of the operation as an exception object.
        /// </summary>
        public DomainException OperationResult { get; set; }
        /// <summary>
        /// Seznam konkretnich objektu nad kterymi je operace provadena
        /// </summary>
        public List<IKVData> Orig { get; set; }
        /// <summary>
        /// State of the objects after the operation, next to Orig.
        /// </summary>
        public List<IKVData> Changed { get; set; }
        /// <summary>
        /// Message for special types of audit message where is needed to define what has been done. Can be used in conjunction with "Is_START_RECEIVE_REQUEST" etc.
        /// </summary>
        public string Message { get; set; }

        public AuditMessageCtx AuditMessageCtx { get; private set; }
        
        /// <summary>
        /// Special type of audit message to indicate that request has been received.
        /// </summary>
        public bool Is_START_RECEIVE_REQUEST { get; set; }

        /// <summary>
        /// Special type of audit message to indicate that response response has been sent.
        /// </summary>
        public bool Is_FINISH_SEND_RESPONSE { get; set; }
        
        public AuditMessage(AuditMessageCtx auditMessageCtx)
        {
            // Both lists start empty, never null, so callers can add to them right away.
            Orig = new List<IKVData>();
            Changed = new List<IKVData>();
            AuditMessageCtx = auditMessageCtx;
        }
    }

}
