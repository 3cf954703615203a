/*
 * Names two occurrence data kinds, implicitly numbered 0 and 1.
 */
namespace RALROVO.SCADA.Modules.Schemas.Occurrences
{
    public enum OccurrenceDataType
    {
        DataPoint,
        DataPointProperty
    }
}
