/*
 * Per-call context shared by audit messages and module calls, holding the authenticated user, the
 * creating app and permission context, and an Id that tags the call.
 */
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using System.Threading;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;

namespace RALROVO.Domain2.Shared.Audit
{
    public class AuditMessageCtx
    {
        public UserInfoBase AuthUser { get; set; }
        public uint? App { get; private set; } // App by which AuditMessageCtx has been created - only in some cases

        public PermissionContext? PermCtx { get; private set; } // Context by which AuditMessageCtx has been created
        public PermissionTypes? PermType { get; set; } // set just in some cases

        public string Message { get; set; }

        public string Id { get; private set; }

        public DebugDiagnostic.DebugDiagnostic DebugDiagnostic { get; private set; }

        public AuditMessageCtx(uint? app, PermissionContext? permCtx, string callIdentifier, DebugDiagnostic.DebugDiagnostic debugDiagnostic)
        {
            // Combines the constructing thread's managed id with the call identifier, so thread 12
            // and "Login" give "12_Login".
            Id = string.Format("{0}_{1}", Thread.CurrentThread.ManagedThreadId, callIdentifier);
            App = app;
            PermCtx = permCtx;
            DebugDiagnostic = debugDiagnostic;
        }

        public AuditMessageCtx CreateCustomCopyAndExtendDebugDiagnosticId(string debugDiagnosticIdExtension)
        {
            // MemberwiseClone makes a shallow copy that also carries the private-set App, PermCtx
            // and Id and shares AuthUser with the original. Only DebugDiagnostic is replaced, and
            // it stays null if the original had none.
            AuditMessageCtx newOne = (AuditMessageCtx)this.MemberwiseClone();
            newOne.DebugDiagnostic = DebugDiagnostic?.CreateCopyAndExtendDebugDiagnosticId(debugDiagnosticIdExtension);
            return newOne;
        }
    }
}
