/*
 * Result codes for project storage calls. The first five take their values from the shared
 * predefined codes, so they compare equal to them; storage-specific codes start at None.
 */
using RALROVO.Core.Rest.RemoteData;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
 public enum ProjectStorageResultCode
 {
  OK = PredefinedResultCode.OK,
  InvalidParameters = PredefinedResultCode.InvalidParameters,
  InternalError = PredefinedResultCode.InternalError,
  Cancelled = PredefinedResultCode.Cancelled,
  TemporarilyUnavailable = PredefinedResultCode.TemporarilyUnavailable,

  None = PredefinedResultCode.NextCodeRangeStart + 200,


  /// <summary>
  /// Implicit numbering continues from None, so with None = N these four are N+1 to N+4.
  /// </summary>
  Storage_WrongRecordId,
  Storage_RecordNotFound,
  Storage_RecordAlreadyExists,
  Storage_RecordIsAmbiguous,
  /// <summary>
  /// The explicit value skips N+5, so this is N+6 and Storage_RecordExternallyChanged is N+7.
  /// </summary>
  Storage_RecordNotModified = None + 6,
  Storage_RecordExternallyChanged,

 }
}
