namespace RALROVO.Drivers.SscpParser
{
    /// <summary>
    /// 
    /// </summary>
    public struct UidOffsetPair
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
        /// <param name="uid"></param>
        /// <param name="offset"></param>
        public UidOffsetPair(uint uid, uint offset)
        {
            // This is a plain pair of two uints; nothing is validated.
            Uid = uid;
            Offset = offset;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The output looks like "[5:12]".
            return string.Format("[{0}:{1}]", Uid, Offset);
        }
    }

    /// <summary>
    /// 
    /// </summary>
    public struct CompStackElement
    {
        /// <summary>
        /// 
        /// </summary>
        public CompStackElementType StType;

        /// <summary>
        /// 
        /// </summary>
        public object Value;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="stType"></param>
        /// <param name="value"></param>
        public CompStackElement(CompStackElementType stType, object value)
        {
            // Value is a boxed object whose actual type is not checked against StType here.
            StType = stType;
            Value = value;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // A null Value prints as an empty string after the colon.
            return string.Format("{0}: {1}", StType, Value);
        }
    }
}
