/*
 * Structured storage result codes; the first five take their values from the shared predefined
 * codes.
 */
using RALROVO.Core.Rest.RemoteData;

namespace RALROVO.StructuredStorage.Shared
{
 public enum StructuredStorageResultCode
 {
  OK = PredefinedResultCode.OK,
  InvalidParameters = PredefinedResultCode.InvalidParameters,
  InternalError = PredefinedResultCode.InternalError,
  Cancelled = PredefinedResultCode.Cancelled,
  TemporarilyUnavailable = PredefinedResultCode.TemporarilyUnavailable,

  /// <summary>
  /// These three continue implicitly after TemporarilyUnavailable, so their numbers depend on that
  /// predefined value.
  /// </summary>
  LockIdNotFound,
  TransactionIdNotFound,
  InvalidUsage,

  /// <summary>
  /// SchemaNeeded opens the next code range, and LimitationExceeded follows it at +1.
  /// </summary>
  SchemaNeeded = PredefinedResultCode.NextCodeRangeStart,
  LimitationExceeded,

  None = PredefinedResultCode.NextCodeRangeStart + 200,


 }
}
