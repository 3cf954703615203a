/*
 * Numeric ids for kinds of variable metadata, from 0 up to 10.
 */
namespace RALROVO.Drivers.SscpParser
{
    public enum VariableMetadataId
    {
        All = 0,
        TimeStamp = 1,
        StatusFlags = 2,
        DataType = 3,
        Name = 4,
        Unit = 5,
        ValueStructure = 6,
        StateTexts = 7,
        Description = 8,
        MinimalValue = 9,
        MaximalValue = 10,
        /// <summary>
        /// Last shares MaximalValue's value of 10, the highest id, rather than adding an eleventh
        /// value.
        /// </summary>
        Last = MaximalValue
    }
}
