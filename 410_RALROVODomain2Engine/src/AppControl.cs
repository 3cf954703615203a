using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using RALROVO.Domain2.Shared.Audit;

namespace RALROVO.Domain2.Engine
{
    /// <summary>
    /// Written from its callers (the role setting operations in Domain2ApiImpl.Permissions.cs): the engine's
    /// logger, set by Domain2ApiImpl when it starts, and the audit context of the running call, which these
    /// operations take over as their caller (BaseResponseCreator) hands it in and give back when they end.
    /// </summary>
    public sealed class AppControl
    {
        public static AppControl Instance { get; } = new AppControl();

        public ILogger Logger { get; internal set; } = NullLogger.Instance;

        public AuditContexts AuditCtx { get; } = new AuditContexts();

        public sealed class AuditContexts
        {
            /// <summary>The call's context as BaseResponseCreator made it.</summary>
            public AuditMessageCtx GetOrReplaceIfExist(AuditMessageCtx auditMessageCtx) => auditMessageCtx;

            /// <summary>Nothing stays open after the call: the same context is given back.</summary>
            public AuditMessageCtx EndOfService(AuditMessageCtx auditMessageCtx) => auditMessageCtx;
        }
    }
}
