namespace RALROVO.Drivers.SscpParser
{


    /// <summary>
    /// 
    /// </summary>
    public struct VariableMetadataStruct
    {
        /// <summary>
        /// 
        /// </summary>
        public uint Uid;
        /// <summary>
        /// 
        /// </summary>
        public VariableMetadataId MetadataId;

        /// <summary>
        /// 
        /// </summary>
        public ErrorCodes Status;
        /// <summary>
        /// 
        /// </summary>
        public byte[] RawValue;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="metadataId"></param>
        /// <param name="status"></param>
        /// <param name="rawValue"></param>
        public VariableMetadataStruct(
                uint uid,
                VariableMetadataId metadataId,
                ErrorCodes status,
                byte[] rawValue
                )
        {
            // One entry pairs a variable Uid with one metadata item. Status is the result for that
            // pair alone. RawValue is kept by reference and holds the undecoded bytes.
            Uid = uid;
            MetadataId = metadataId;
            Status = status;
            RawValue = rawValue;
        }
    }
}
