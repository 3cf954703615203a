/*
 * Request data for the ping call, adding one readiness-check flag to what BaseRequestDataV3
 * carries; PingInputV3Stj holds the same field for reading and writing JSON.
 */
#pragma warning disable CA1707 // Identifiers should not contain underscores

namespace RALROVO.Service.Shared.Rest.V3
{
    /******************************************************/
    /******************************************************/
    /*                                                    */
    /*                                                    */
    /*                                                    */
    /*             SEE:    PingInputV3.cs                 */
    /*                                                    */
    /*                                                    */
    /*                                                    */
    /******************************************************/
    /******************************************************/


    public class PingInputV3 : BaseRequestDataV3
    {
        /// <summary>
        /// Defaults to false when the caller does not set it.
        /// </summary>
        public bool ReadyCheck { get; set; } = false;
    }
}
