/*
 * Maps a StructuredStorageResultCode to a short message. Named cases get fixed text, and every
 * other value falls to the default branch.
 */
using System;

namespace RALROVO.StructuredStorage.Shared
{
    public static class StructuredStorageResultCodeHelper
    {
        /// <summary>
        /// Decodes given "StructuredStorageResultCode" into a string description.
        /// </summary>
        /// <param name="errorCode">The error code to decode.</param>
        public static string CodeToMessage(StructuredStorageResultCode errorCode)
        {
            switch (errorCode)
            {
                case StructuredStorageResultCode.OK:
                    return "OK.";
                case StructuredStorageResultCode.InvalidParameters:
                    return "Invalid parameters.";
                case StructuredStorageResultCode.InternalError:
                    return "Internal error.";
                case StructuredStorageResultCode.Cancelled:
                    return "Operation cancelled.";
                case StructuredStorageResultCode.TemporarilyUnavailable:
                    return "Operation is temporarily unavailable.";
                case StructuredStorageResultCode.SchemaNeeded:
                    return "Schema is needed.";
                case StructuredStorageResultCode.LimitationExceeded:
                    return "Engine limitation exceeded.";
                case StructuredStorageResultCode.None:
                    return "None.";
                case StructuredStorageResultCode.DuplicateEntry:
                    return "Unique constraint failed.";
                default:
                    {
                        // Defined members without fixed text print their enum name followed by a
                        // period. Values outside the enum, such as an integer cast to it, print an
                        // "Unknown" message showing the number.
                        if (Enum.IsDefined(typeof(StructuredStorageResultCode), errorCode) == true)
                            return $"{errorCode}.";
                        else
                            return $"Unknown StructuredStorageResultCode ({errorCode}).";
                    }
            }
        }
    }
}
