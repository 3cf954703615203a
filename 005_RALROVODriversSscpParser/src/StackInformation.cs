using System.Collections.Generic;

namespace RALROVO.Drivers.SscpParser
{
    /// <summary>
    /// 
    /// </summary>
    public struct StackInformation
    {
        /// <summary>
        /// 
        /// </summary>
        public ExceptionErrorCode ErrCode;

        /// <summary>
        /// 
        /// </summary>
        public byte TaskId;

        /// <summary>
        /// 
        /// </summary>
        public List<UidOffsetPair> CallStack;

        /// <summary>
        /// 
        /// </summary>
        public List<CompStackElement> CompStack;

        /// <summary>
        /// 
        /// </summary>
        public static readonly StackInformation Empty = default(StackInformation);
    }
}
