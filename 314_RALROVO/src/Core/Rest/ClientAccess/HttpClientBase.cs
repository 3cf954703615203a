/*
 * Shared HTTP transport for client access. Each instance owns one HttpClient and a base URI forced
 * to end in '/'. It offers a TCP probe of that host and port, and a protected POST helper that
 * takes a request serializer and a response deserializer. Derived classes implement the public
 * generic ExecuteRequestAsync by passing format-specific delegates to that helper, and Dispose
 * releases the HttpClient.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using RALROVO.Core.Rest.RemoteData;



namespace RALROVO.Core.Rest.ClientAccess
{
  public abstract class HttpClientBase
    : IClientAccess, IDisposable
  {
    /// <summary>
    /// The first argument omits a byte-order mark; the second makes invalid bytes throw rather than
    /// be silently replaced.
    /// </summary>
    public static readonly Encoding UTF8NoBOMEncoding = new UTF8Encoding (false, true);
    private HttpClient _HttpClient;
    private Uri        _BaseUri;



    public abstract Task<GlobalResponse<TResp>> ExecuteRequestAsync<TResp, TReq> (GlobalRequest<TReq> request, string relativePath) where TResp : class, new() where TReq : class;



    public HttpClientBase (Uri baseUri)
    {
      _HttpClient = new HttpClient();
      _HttpClient.DefaultRequestHeaders.ConnectionClose = false;

      // Be sure the Path is ended with '/'
      var absUri = baseUri.AbsoluteUri.TrimEnd ('/') + "/";
      _BaseUri = new Uri (absUri);
    }



    public bool CheckServerListens()
    {
      // The socket is IPv4 only and is closed when the using block ends, so the probe leaves no
      // connection open.
      using (var socket = new Socket (AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
        try
        {
          socket.Connect (_BaseUri.Host, _BaseUri.Port);
          return true;
        }
        catch (SocketException ex)
        {
          // Only a refused connection counts as "not listening"; other socket errors, such as an
          // unresolvable host or a timeout, propagate to the caller.
          if (ex.SocketErrorCode == SocketError.ConnectionRefused)
            return false;

          throw;
        }
    }



    protected async Task<GlobalResponse<TResp>> ExecuteRequestAsync<TResp>(
      Action<System.IO.MemoryStream> requestSerializer, string contentType,
      string relativePath,
      Func<System.IO.Stream, GlobalResponse<TResp>> deserialize)
      where TResp : class
    {
      // One buffer serves both directions: it first holds the serialized request, then is cleared
      // and refilled with the response body.
      using (var ms = new System.IO.MemoryStream (1024))
      {
        requestSerializer (ms);
        using (var content = new ByteArrayContent (ms.ToArray()))
        {
          content.Headers.ContentType = new MediaTypeHeaderValue (contentType);

          using (var result = await _HttpClient.PostAsync (new Uri (_BaseUri, relativePath), content))
          {
            // Truncating drops the request bytes, and rewinding lets the deserializer read the
            // response from the start; the HTTP status code is not examined here.
            ms.SetLength (0);
            await result.Content.CopyToAsync (ms);
            ms.Position = 0;

            // Without a deserializer the response is still downloaded, but the method returns
            // null.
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
