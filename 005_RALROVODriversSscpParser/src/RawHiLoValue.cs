/*
 * Pairs a variable's UID, offset and length with a raw byte buffer for it. ToString prints the
 * three location fields and a marker showing whether data is present.
 */
namespace RALROVO.Drivers.SscpParser
{
    /// <summary>
    /// 
    /// </summary>
    public struct RawHiLoValue
    {
        /// <summary>
        /// 
        /// </summary>
        public VariableDefinition VariableItem;
        /// <summary>
        /// 
        /// </summary>
        public byte[] Data;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="identification"></param>
        /// <param name="data"></param>
        public RawHiLoValue(VariableDefinition identification, byte[] data)
        {
            VariableItem = identification;
            // The array reference is stored, not copied, so later changes by the caller show
            // through this struct.
            Data = data;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Calling ToString on a byte array yields its type name rather than its contents. The
            // output therefore only shows whether data is present, or "NULL" when it is not.
            return string.Format("UID: {0}, Ofs: {1}, Len: {2} = Data: {3}",
                 VariableItem.Uid, VariableItem.Offset, VariableItem.Length,
                 (Data) != null ? Data.ToString() : "NULL");
        }
    }
}
