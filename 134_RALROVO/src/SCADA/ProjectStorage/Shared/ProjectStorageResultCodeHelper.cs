/*
 * Turns a ProjectStorageResultCode into a short message ending in a period. Codes with written
 * text return it; any other defined enum member returns its own name, and a value outside the
 * enum, such as one cast from an integer, returns an "Unknown" message with the value.
 */
using System;
using Newtonsoft.Json;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
    public static class ProjectStorageResultCodeHelper
    {
        public static string CodeToMessage(ProjectStorageResultCode errorCode)
        {
            switch (errorCode)
            {
                case ProjectStorageResultCode.OK:
                    return "OK.";
                case ProjectStorageResultCode.None:
                    return "None.";
                case ProjectStorageResultCode.InternalError:
                    return "Internal error.";
                case ProjectStorageResultCode.Cancelled:
                    return "Operation cancelled.";
                case ProjectStorageResultCode.TemporarilyUnavailable:
                    return "Operation is temporarily unavailable.";
                case ProjectStorageResultCode.InvalidParameters:
                    return "Invalid parameters.";
                case ProjectStorageResultCode.Storage_WrongRecordId:
                    return "Bad format of record ID.";
                case ProjectStorageResultCode.Storage_RecordNotFound:
                    return "Record not found.";
                case ProjectStorageResultCode.Storage_RecordAlreadyExists:
                    return "Record already exists.";
                case ProjectStorageResultCode.Storage_RecordIsAmbiguous:
                    return "Record is ambiguous.";
                case ProjectStorageResultCode.Storage_RecordNotModified:
                    return "Record not modified.";
                case ProjectStorageResultCode.Storage_RecordExternallyChanged:
                    return "Record externally changed.";
                default:
                    // Enum.IsDefined separates members without written text from undefined
                    // numbers: a member named X gives "X." while an undefined 999 gives "Unknown
                    // ProjectStorageResultCode (999).".
                    if (Enum.IsDefined(typeof(ProjectStorageResultCode), errorCode))
                    {
                        return $"{errorCode.ToString()}.";
                    }
                    return $"Unknown {nameof(ProjectStorageResultCode)} ({errorCode}).";
            }
        }
    }
}
