/*
 * Base for POST callers that send a V3 request envelope and expect a V3 response envelope. Derived
 * classes turn the request into HTTP content and parse the response stream. This class puts that
 * content on the outgoing message and checks the reply: a status other than 200 or a media type
 * other than application/json gives TransmitProblem. A parse failure, a missing body or a missing
 * result gives ResponseProblem, and anything else gives Ok with the data.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json;
using RALROVO.Core.IO;
using RALROVO.Core2.Rest.RemoteData;
using RALROVO.Service.Client.ApiCaller.Newtonsoft;



namespace RALROVO.Service.Client.Rest.V3.Obsolete
{
  public abstract class ApiCallerAbstractV3<TReqData, TRespData>
    : ApiCallerAbstract<ResponseV3<TRespData>>
  {
    /// <summary>
    /// Kept from construction until BuildRequest serializes it.
    /// </summary>
    protected RequestV3<TReqData> m_Request;



    public ApiCallerAbstractV3 (ApiClient apiClient, string relativeUri, RequestV3<TReqData> request, CancellationToken cancellationToken)
      : base (apiClient, HttpMethod.Post, relativeUri, cancellationToken)
    {
      m_Request = request;
    }


    protected abstract void SerializeRequest (RequestV3<TReqData> request, out HttpContent requestContent, out long? contentLength);

    protected abstract Task<ResponseV3<TRespData>> DeserializeResponseAsync (System.IO.Stream responseData, CancellationToken cancellationToken);



    protected override void BuildRequest (ApiCallerRequest requestToFill)
    {
      // The serializer reports the body length itself; null is passed on unchanged as an unknown
      // length.
      SerializeRequest (m_Request, out var content, out var contentLength);

      requestToFill.RequestLength = contentLength;
      requestToFill.RequestMessage.Content = content;
    }



    protected override void OnSuccess (ApiCallerResult<ResponseV3<TRespData>> apiCallerResult)
    {
      // Drops the last two characters, so "ab, cd, " becomes "ab, cd"; null or shorter values are
      // left as they are.
      if (m_SuccessInfo?.Length >= 2)
        m_SuccessInfo = m_SuccessInfo.Substring (0, m_SuccessInfo.Length - 2);

      // "?" is logged when the response or its result carries no code text.
      LogDebug ("Done[{0}] {1}{2}", apiCallerResult.Response?.Result?.CodeTxt ?? "?", FormatDurations (), m_SuccessInfo ?? string.Empty);
    }



    protected override void OnFailure (ApiCallerResult<ResponseV3<TRespData>> apiCallerResult)
    {
      LogDebug ("Failed[{0}] {1}", apiCallerResult.CallResult, FormatDurations ());
    }



    protected override async Task<ApiCallerResponse<ApiCallerResult<ResponseV3<TRespData>>>> ProcessResponseAsync (HttpResponseMessage response)
    {
      // Only 200 is accepted, so other success codes such as 204 are also reported as a transmit
      // problem, with no response length.
      if (response.StatusCode != HttpStatusCode.OK)
      {
        LogError ("Unexpected http code: {0} ({1}).", (int)response.StatusCode, response.StatusCode);
        return new ApiCallerResponse<ApiCallerResult<ResponseV3<TRespData>>> () { Result = new ApiCallerResult<ResponseV3<TRespData>> (CallResult.TransmitProblem, "Unexpected http code: " + response.StatusCode.ToString (), null) };
      }

      var contentTypeExpected = "application/json";
      // Only the media type is compared, so "application/json; charset=utf-8" passes. The
      // comparison is exact and case-sensitive, and a missing header gives null and fails.
      if (response.Content.Headers.ContentType?.MediaType != contentTypeExpected)
      {
        var txt = string.Format ("Unexpected ContentType: '{0}' (expected '{1}').", response.Content.Headers.ContentType?.MediaType, contentTypeExpected);
        LogError (txt);
        return new ApiCallerResponse<ApiCallerResult<ResponseV3<TRespData>>> () { Result = new ApiCallerResult<ResponseV3<TRespData>> (CallResult.TransmitProblem, txt, null) };
      }

      using (var responseStream = await response.Content.ReadAsStreamAsync ())
      using (var byteCountingResponseStream = new ByteCountingStream (responseStream))
      {
        ResponseV3<TRespData> resultData;
        try
        {
          resultData = await DeserializeResponseAsync (byteCountingResponseStream, m_CancellationToken);
        }
        catch (JsonException ex)
        {
          return new ApiCallerResponse<ApiCallerResult<ResponseV3<TRespData>>> () { ResponseLength = byteCountingResponseStream.ReadByteCount, Result = new ApiCallerResult<ResponseV3<TRespData>> (CallResult.ResponseProblem, "Response deserialization failed. " + ex.Message, null) };
        }

        // This path and the missing-result path return no ResponseLength, even though the body was
        // read.
        if (resultData == null)
          return new ApiCallerResponse<ApiCallerResult<ResponseV3<TRespData>>> () { Result = new ApiCallerResult<ResponseV3<TRespData>> (CallResult.ResponseProblem, "Response body is missing.", null) };

        if (resultData.Result == null)
          return new ApiCallerResponse<ApiCallerResult<ResponseV3<TRespData>>> () { Result = new ApiCallerResult<ResponseV3<TRespData>> (CallResult.ResponseProblem, "Response result is missing.", null) };

        // Success carries both the parsed envelope and the number of bytes read from the body.
        return new ApiCallerResponse<ApiCallerResult<ResponseV3<TRespData>>> () { ResponseLength = byteCountingResponseStream.ReadByteCount, Result = new ApiCallerResult<ResponseV3<TRespData>> (CallResult.Ok, null, resultData) };
      }
    }
  }
}
