/*
 * Maps an orchestrator result code to a short message for API clients. Named codes get fixed text,
 * and every other value gets text built from the enum name or from the raw number.
 */
using System;

namespace RALROVO.SCADA.Orchestrator.Shared
{
    /// <summary>
    /// Helper for result codes of orchestrator
    /// </summary>
    public static class OrchestratorResultCodeHelper
    {
        /// <summary>
        /// Convert error codes to error messages for API client
        /// </summary>
        public static string CodeToMessage(OrchestratorResultCode errorCode)
        {
            switch (errorCode)
            {
                case OrchestratorResultCode.OK: return "OK.";
                case OrchestratorResultCode.None: return "None.";
                case OrchestratorResultCode.InternalError: return "Internal error.";
                case OrchestratorResultCode.Cancelled: return "Operation cancelled.";
                case OrchestratorResultCode.TemporarilyUnavailable: return "Operation is temporarily unavailable.";
                case OrchestratorResultCode.InvalidParameters: return "Invalid parameters.";
                case OrchestratorResultCode.Storage_WrongRecordId: return "Bad format of record ID.";
                case OrchestratorResultCode.Storage_RecordNotFound: return "Record not found.";
                case OrchestratorResultCode.Storage_RecordAlreadyExists: return "Record already exists.";
                case OrchestratorResultCode.Storage_RecordIsAmbiguous: return "Record is ambiguous.";
                case OrchestratorResultCode.ErrorByMessage: return "See message.";

                // Codes with no case land here. DS2BaseCode (100) is defined, so it yields
                // "DS2BaseCode.". An undefined value, such as 150 cast to the enum, yields
                // "Unknown OrchestratorResultCode (150)." because an undefined enum value formats
                // as its number.
                default:
                    return Enum.IsDefined(typeof(OrchestratorResultCode), errorCode) ?
                        $"{errorCode}." :
                        $"Unknown OrchestratorResultCode ({errorCode}).";
            }
        }
    }
}
