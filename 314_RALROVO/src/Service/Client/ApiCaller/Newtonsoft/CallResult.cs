namespace RALROVO.Service.Client.ApiCaller.Newtonsoft
{
    /// <summary>
    /// Client side stage of failure, separate from the result code the server returns.
    /// </summary>
    public enum CallResult {
        Ok = 0,
        InternalError = 1,
        RequestProblem = 2,
        TransmitProblem = 3, // for example, remote side is turned off 
        ResponseProblem = 4,
    }
}
