/*
 * Occurrence data types, with explicit values fixing each member's underlying number.
 */
namespace RALROVO.SCADA.Modules.Schemas.Shared.Occurrences
{
  public enum OccurrenceDataType
  {
    DataPoint = 0,
    DataPointProperty = 1,
  }
}
