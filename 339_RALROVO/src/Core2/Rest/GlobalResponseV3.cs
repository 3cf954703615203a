using Newtonsoft.Json;

namespace RALROVO.Core2.Rest
{
    /// <summary>
    /// The response wrapping class of the our GlobalAPI requests, which is correct in some sense.
    /// </summary>
    /// <typeparam name="T">The type of the inner responsase.</typeparam>
    public sealed class GlobalResponseV3<T> where T : EmptyDataV3, new()
    {
        /// <summary>
        /// Default constructor. Initializes the value of the Result property to Ok.
        /// </summary>
        public GlobalResponseV3()
        {
            // Only the parameterless constructor defaults Result to Ok; the others take the
            // caller's result as given, null included.
            Result = new ResultV3(V3BaseResultCode.Ok);
        }


        /// <summary>
        /// The result of request.
        /// </summary>
        public ResultV3 Result { get; set; }

        /// <summary>
        /// The inner response.
        /// </summary>
        public T Data { get; set; }

        /// <summary>
        /// Request data specification
        /// </summary>
        public RequestResponseSegmentation Segmentation { get; set; }


        /// <summary>
        /// Omitted from the serialized json string when null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public object Trace { get; set; } = null;


        /// <summary>
        /// Constructor with the result.
        /// </summary>
        /// <param name="result">The setting result.</param>
        public GlobalResponseV3(ResultV3 result)
        {
            // Data stays null unless the two-argument constructor is used.
            Result = result;
        }

        /// <summary>
        /// Constructor with the inner response.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="data">The inner response.</param>
        public GlobalResponseV3(ResultV3 result, T data) : this(result)
        {
            Data = data;
        }

       
    }
}
