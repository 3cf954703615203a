namespace RALROVO.Service.Shared.Rest.V3
{
    /// <summary>
    /// Request processing mode
    /// </summary>
    public enum RequestMode
    {

        /// <summary>
        /// normal request processing mode - a standard method call
        /// </summary>
        Process,

        /// <summary>
        /// request validation mode - a request is properly formatted an validated, returns HasError==false an zero ResultCode if the request is valid
        /// </summary>
        Validate,

        /// <summary>
        /// request documentation - a request returns a JSON document containing C# definition of request/response objects
        /// </summary>
        Documentation
    }
}
