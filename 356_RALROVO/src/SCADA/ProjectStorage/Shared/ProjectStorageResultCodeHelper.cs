/*
 * Turns a ProjectStorageResultCode into a short English sentence that ends with a period.
 */
using System;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
    public static class ProjectStorageResultCodeHelper
    {
        public static string CodeToMessage(ProjectStorageResultCode errorCode)
        {
            // Each code that has its own case gets a fixed text; any other value falls through to
            // the default branch.
            switch (errorCode)
            {
                case ProjectStorageResultCode.OK: return "OK.";
                case ProjectStorageResultCode.None: return "None.";
                case ProjectStorageResultCode.InternalError: return "Internal error.";
                case ProjectStorageResultCode.Cancelled: return "Operation cancelled.";
                case ProjectStorageResultCode.TemporarilyUnavailable: return "Operation is temporarily unavailable.";
                case ProjectStorageResultCode.InvalidParameters: return "Invalid parameters.";
                case ProjectStorageResultCode.Storage_WrongRecordId: return "Bad format of record ID.";
                case ProjectStorageResultCode.Storage_RecordNotFound: return "Record not found.";
                case ProjectStorageResultCode.Storage_RecordAlreadyExists: return "Record already exists.";
                case ProjectStorageResultCode.Storage_RecordIsAmbiguous: return "Record is ambiguous.";
                case ProjectStorageResultCode.Storage_RecordNotModified: return "Record not modified.";
                case ProjectStorageResultCode.Storage_RecordExternallyChanged: return "Record externally changed.";
                default:
                    // A code defined in the enum but without its own case is rendered as its enum
                    // name plus a period. A value outside the enum, for example one cast from an
                    // int, gets the "Unknown ProjectStorageResultCode" text with the value's
                    // string form in parentheses.
                    if (Enum.IsDefined(typeof(ProjectStorageResultCode), errorCode))
                        return $"{errorCode}.";
                    else
                        return $"Unknown ProjectStorageResultCode ({errorCode}).";
            }
        }
    }



}
