namespace RALROVO.Drivers.SscpParser
{
    /// <summary>
    /// 
    /// </summary>
    public enum VariableMetadataFlags
    {
        /// <summary>
        /// 
        /// </summary>
        CommError = (1 << 0),
        /// <summary>
        /// 
        /// </summary>
        ManualMode = (1 << 1),
        /// <summary>
        /// 
        /// </summary>
        Writable = (1 << 2)
    };

    /// <summary>
    /// 
    /// </summary>
    public enum VariableMetadataId
    {
        /// <summary>
        /// 
        /// </summary>
        All = 0,
        /// <summary>
        /// 
        /// </summary>
        TimeStamp = 1,
        /// <summary>
        /// 
        /// </summary>
        StatusFlags = 2,
        /// <summary>
        /// 
        /// </summary>
        DataType = 3,
        /// <summary>
        /// 
        /// </summary>
        Name = 4,
        /// <summary>
        /// 
        /// </summary>
        Unit = 5,
        /// <summary>
        /// 
        /// </summary>
        ValueStructure = 6,
        /// <summary>
        /// 
        /// </summary>
        StateTexts = 7,
        /// <summary>
        /// 
        /// </summary>
        Description = 8,
        /// <summary>
        /// 
        /// </summary>
        MinimalValue = 9,
        /// <summary>
        /// 
        /// </summary>
        MaximalValue = 10,
        /// <summary>
        /// 
        /// </summary>
        Last = MaximalValue,
    };

    /// <summary>
    /// 
    /// </summary>
    public enum ValueTransferFlags : byte
    {
        /// <summary>
        /// 
        /// </summary>
        GetAllValues = 0,
        /// <summary>
        /// 
        /// </summary>
        GetAllValuesWithMetadata = 1,
        /// <summary>
        /// 
        /// </summary>
        GetChangedValues = 2,
        /// <summary>
        /// 
        /// </summary>
        GetChangedValuesWithMetadata = 3,
        /// <summary>
        /// 
        /// </summary>
        GetCompactValues = 4,

        /// <summary>
        /// 
        /// </summary>
        TaskIdPresent = (1 << 4),
        /// <summary>
        /// 
        /// </summary>
        WriteLargeData = (1 << 5),
        /// <summary>
        /// 
        /// </summary>
        UseVmUid = (1 << 6),
        /// <summary>
        /// 
        /// </summary>
        UseOffsetAndLength = (1 << 7),
    };

}
