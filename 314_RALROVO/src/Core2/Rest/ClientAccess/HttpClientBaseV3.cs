/*
 * HTTP transport for the V3 protocol. It owns one HttpClient and a base URI normalised to end in
 * '/', can probe the server over TCP, and provides a protected POST helper. Derived classes
 * implement the typed ExecuteRequestAsync by passing a request serializer and a response
 * deserializer to that helper. Response data types must derive from BaseResponseDataV3 and request
 * data types from BaseRequestDataV3, and Dispose releases the HttpClient.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Threading.Tasks;
using RALROVO.Core2.Rest.RemoteData;



namespace RALROVO.Core2.Rest.ClientAccess
{
  public abstract class HttpClientBaseV3
    : IClientAccessV3, IDisposable
  {
    private HttpClient _HttpClient;
    private Uri        _BaseUri;



    public abstract Task<ResponseV3<TRespDataV3>> ExecuteRequestAsync<TRespDataV3, TReqDataV3>(RequestV3<TReqDataV3> request, string relativePath) where TRespDataV3 : BaseResponseDataV3, new() where TReqDataV3 : BaseRequestDataV3;



    public HttpClientBaseV3(Uri baseUri)
    {
      _HttpClient = new HttpClient();
      _HttpClient.DefaultRequestHeaders.ConnectionClose = false;

      // Be sure the Path is ended with '/'
      var absUri = baseUri.AbsoluteUri.TrimEnd ('/') + "/";
      _BaseUri = new Uri (absUri);
    }



    public bool CheckServerListens()
    {
      // This IPv4 socket only tests whether a TCP connection to host and port succeeds; it is
      // closed when the block ends.
      using (var socket = new Socket (AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
        try
        {
          socket.Connect (_BaseUri.Host, _BaseUri.Port);
          return true;
        }
        catch (SocketException ex)
        {
          // A refused connection returns false; any other socket error is rethrown, so callers
          // must expect exceptions for unreachable or unresolvable hosts.
          if (ex.SocketErrorCode == SocketError.ConnectionRefused)
            return false;

          throw;
        }
    }



    protected async Task<ResponseV3<TRespDataV3>> ExecuteRequestAsync<TRespDataV3>(
      Action<System.IO.MemoryStream> requestSerializer, string contentType,
      string relativePath,
      Func<System.IO.Stream, ResponseV3<TRespDataV3>> deserialize)
      where TRespDataV3 : BaseResponseDataV3, new()
    {
      // The same buffer holds the request body first and the response body afterwards.
      using (var ms = new System.IO.MemoryStream (1024))
      {
        requestSerializer (ms);
        // ToArray copies the request bytes, so the buffer can be reused for the response while the
        // content is sent.
        using (var content = new ByteArrayContent (ms.ToArray()))
        {
          content.Headers.ContentType = new MediaTypeHeaderValue (contentType);

          using (var result = await _HttpClient.PostAsync (new Uri (_BaseUri, relativePath), content))
          {
            // Clear the request bytes and rewind after copying, so the deserializer sees only the
            // response from its start; the HTTP status is not checked.
            ms.SetLength (0);
            await result.Content.CopyToAsync (ms);
            ms.Position = 0;

            // A null deserializer makes the call return null after the body has been read.
            if (deserialize != null)
              return deserialize (ms);
          }
        }
      }

      return null;
    }



    public void Dispose ()
    {
      Dispose (true);
    }



    protected void Dispose (bool disposing)
    {
      if (disposing)
        _HttpClient.Dispose();
    }
  }
}
