namespace RALROVO.Service.Server.Rest.V3
{
    /// <summary>
    /// Result of processing an API call; NoDataChange marks data already current for the caller.
    /// </summary>
    public class ApiProcessOutput<TResp>
    {
        public TResp ResponseData; //response data structure instance
        public string DataVersion; //version of the data returned (version of some row in DB)
        public bool NoDataChange = false; //flag that ресурс was not updated (up-to-date)
    }

    /// <summary>
    /// One request of a sequence, carried as raw JSON together with credentials shared across the
    /// sequence.
    /// </summary>
    public class SequenceRequestItem
    {
        public string RequestJson;
        public RALROVO.Core2.Rest.RemoteData.ServerCredentialsV3 SharedCredentials;
    }
}
