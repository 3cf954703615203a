/*
 * Kinds of states-mapping error: duplicate, out-of-range or decimal values, or other.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
  public enum StatesMappingErrorKind
  {
    DuplicateValue,
    OutOfRangeValue,
    DecimalValue,
    Other
  }
}
