namespace RALROVO.Core2.Rest
{
    /// <summary>
    /// The result of the 'Global' API requests,    like: GetModelsList, GetFiltered states, GetFilteredWithHistory
    /// </summary>
    public sealed class ResultV3
    {

        /// <summary>
        /// Code of the result according to GlobalResultCode (verbose whole number from 0 - 15000). 
        /// </summary>
        public int Code { get; set; }

        /// <summary>
        /// Code of the result according to ResultSubCode (verbose extension to resultCode). Used for turn out more specific result. 
        /// </summary>
        public int? SubCode { get; set; }


        /// <summary>
        /// Description of the result.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Empty constructor for Newtonsoft serialization (do not use).
        /// </summary>
        public ResultV3() { }


        #region constructors
        
        /// <summary>
        /// Initialize the object.
        /// </summary>
        public ResultV3(int code, int? subCode, string message)
        {
           Code = code;
           SubCode = subCode;
           Message = message;
        }

        /// <summary>
        /// Initialize the object without subcode.
        /// </summary>
        /// <param name="code">The result code.</param>
        /// <param name="message">The description of the result.</param>
        public ResultV3(int code, string message) : this(code, null, message) { }

        /// <summary>
        /// Initialize the object without subcode.
        /// </summary>
        /// <param name="code">The key of the result collection.</param>
        public ResultV3(V3BaseResultCode code) : this((int)code, null, string.Empty) { }

        /// <summary>
        /// Initialize the object without subcode.
        /// </summary>
        /// <param name="code">The key of the result collection.</param>
        /// <param name="desc">The description of the result.</param>
        public ResultV3(V3BaseResultCode code, string desc) : this((int)code, null, desc) { }

        /// <summary>
        /// Initialize the object.
        /// </summary>
        /// <param name="code">The key of the result collection.</param>
        /// <param name="subCode">The value of the result collection.</param>
        /// <param name="desc">The description of the result.</param>
        public ResultV3(V3BaseResultCode code, int subCode, string desc): this((int)code, subCode, desc) { }

        #endregion

        /// <summary>
        /// Converts the object to the string description.
        /// </summary>
        /// <returns>The description of the result.</returns>
        public override string ToString()
        {
           // With a null subcode the parentheses stay empty, e.g. "0()".
           return $"{Code}({SubCode}){Message}";
        }

    }
}
