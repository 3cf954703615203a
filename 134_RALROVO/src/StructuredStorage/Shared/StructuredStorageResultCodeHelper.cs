/*
 * Turns a structured storage result code into a short message. Listed codes get fixed text, other
 * defined enum members fall back to their name followed by a period, and undefined numeric values
 * are reported as unknown.
 */
using System;

namespace RALROVO.StructuredStorage.Shared
{
    /// <summary>
    /// Representes helper class for StructuredStorageResultCode enumeration, how it is named (CodeToMessage function).
    /// </summary>
    public static class StructuredStorageResultCodeHelper
    {
        public static String CodeToMessage(StructuredStorageResultCode errorCode)
        {
            // Each listed code returns its text immediately; unlisted codes fall through to the
            // checks below.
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
            }
            // A defined member without a case above is formatted as its name plus a period, while
            // an undefined value such as (StructuredStorageResultCode)999 yields "Unknown
            // StructuredStorageResultCode (999)."
            if (Enum.IsDefined(typeof(StructuredStorageResultCode), errorCode))
                return String.Format("{0}.", errorCode);
            else
                return String.Format("Unknown StructuredStorageResultCode ({0}).", errorCode);
        }
    }
}
