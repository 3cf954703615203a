namespace RALROVO.Drivers.SscpParser
{
    

    /// <summary>
    /// 
    /// </summary>
    public struct VariableDefinition
    {
        /// <summary>
        /// 
        /// </summary>
        public uint Uid;
        /// <summary>
        /// 
        /// </summary>
        public uint Offset;
        /// <summary>
        /// 
        /// </summary>
        public uint Length;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="offset"></param>
        /// <param name="length"></param>
        public VariableDefinition(uint uid, uint offset, uint length)
        {
            // Offset and Length are stored as given. Nothing checks them against each other or
            // against the variable.
            Uid = uid;
            Offset = offset;
            Length = length;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The output looks like "UID: 5, Ofs: 0, Len: 4".
            return string.Format("UID: {0}, Ofs: {1}, Len: {2}", Uid, Offset, Length);
        }
    }
}
