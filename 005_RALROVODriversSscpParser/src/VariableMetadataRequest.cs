/*
 * Names one variable by UID and lists the metadata items requested for it.
 */
namespace RALROVO.Drivers.SscpParser
{
    

    /// <summary>
    /// 
    /// </summary>
    public struct VariableMetadataRequest
    {
        /// <summary>
        /// 
        /// </summary>
        public uint Uid;
        /// <summary>
        /// 
        /// </summary>
        public VariableMetadataId[] Metadata;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="metadata"></param>
        public VariableMetadataRequest(
                    uint uid,
                    VariableMetadataId[] metadata
                    )
        {
            Uid = uid;
            // The array is kept by reference and not copied. A null array is accepted as is.
            Metadata = metadata;
        }
    }
}
