/*
 * Forwards an incoming IIS request to a backend under a fixed base URI and streams the backend
 * reply back into the same HttpContext. ForwardRequest works out the path below the application
 * root and picks one of two long-lived HttpClients by the caller's Accept-Encoding. It then hands
 * off to TreatResponse, which sends a GET or POST and copies status, content type, encoding and
 * body. Neither client decompresses automatically, so compressed bodies pass through as bytes. The
 * one exception is a deflate reply to a caller that did not accept deflate, which is inflated
 * here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace RALROVO.SCADA.Extensions.Iis
{
  public class ScadaRequestForwarder
  {
    private const string GzipEncoding    = "gzip";
    private const string DeflateEncoding = "deflate";

    /// <summary>
    /// Each forwarder builds its own pair of clients, one asking the backend for deflate and one
    /// for gzip, and reuses both for every forwarded call.
    /// </summary>
    public ScadaRequestForwarder(Uri baseUri)
    {
      m_DeflateHttpClient = InitHttpClient(DeflateEncoding);
      m_GzipHttpClient = InitHttpClient(GzipEncoding);
      m_BaseUri = baseUri;
    }

    /// <summary>
    /// Joins values with a bare comma and no space, so ["gzip","br"] gives "gzip,br"; an empty
    /// collection gives an empty string.
    /// </summary>
    private static string CreateHeaderStringFromCollection(IEnumerable<string> collection)
    {
      string strResult = string.Empty;
      bool first = true;

      foreach (string val in collection)
      {
        if (first)
        {
          first = false;
        }
        else
        {
          strResult += ",";
        }

        strResult += val;
      }

      return strResult;
    }

    private HttpClient InitHttpClient(string acceptEncoding)
    {
      // Automatic decompression is off so the backend's encoded body reaches this code untouched
      // and can be relayed without recompressing.
      HttpClient webClient = new HttpClient(new HttpClientHandler { AutomaticDecompression = DecompressionMethods.None });
      if (acceptEncoding != null)
        webClient.DefaultRequestHeaders.AcceptEncoding.Add(StringWithQualityHeaderValue.Parse(acceptEncoding));

      return webClient;
    }

    private async Task TreatResponse(HttpContext context, string relativePath, string clientAcceptEncoding, HttpClient client, StreamContent content)
    {
      using (HttpResponseMessage response = await (content != null ?
        client.PostAsync(m_BaseUri + relativePath, content) :
        client.GetAsync(m_BaseUri  + relativePath)
        ).ConfigureAwait(false))
      {
        var httpResponse = context.Response;
        // Left at its default if the backend reply has no Content-Type header.
        if (response.Content.Headers.ContentType != null)
          httpResponse.ContentType = response.Content.Headers.ContentType.ToString();
        httpResponse.StatusCode = (int)(response.StatusCode);

        string headerString = CreateHeaderStringFromCollection(response.Content.Headers.ContentEncoding);
        // Cleared first so a Content-Encoding already on the outgoing response cannot remain
        // alongside the one chosen below.
        httpResponse.Headers.Remove("Content-Encoding");

        DeflateStream deflStream = null;

        try
        {
          // A substring test on the joined backend encodings chooses among three paths: pass
          // deflate through when the caller accepts it, inflate it when the caller does not, or
          // relay whatever encoding the backend reported.
          bool deflateExistInResponse = headerString.Contains(DeflateEncoding);

          if (deflateExistInResponse && clientAcceptEncoding != null && clientAcceptEncoding.Contains(DeflateEncoding))
          {
            httpResponse.Headers["Content-Encoding"] = DeflateEncoding;
          }
          else if (deflateExistInResponse)
          {
            // leaveOpen is true, so disposing this wrapper in finally leaves the content stream to
            // be released when the response message is disposed.
            DeflateStream defStream = new DeflateStream(await response.Content.ReadAsStreamAsync().ConfigureAwait(false), CompressionMode.Decompress, true);
            deflStream = defStream;
          }
          else
          {
            // When the backend reported no encoding, this writes an empty header value.
            httpResponse.Headers["Content-Encoding"] = CreateHeaderStringFromCollection(response.Content.Headers.ContentEncoding);
          }

          if (deflStream != null)
          {
            deflStream.CopyTo(httpResponse.OutputStream);
          }
          else
          {
            await response.Content.CopyToAsync(httpResponse.OutputStream).ConfigureAwait(false);
          }
        }
        finally
        {
          if (deflStream != null)
            deflStream.Dispose();
        }
      }
    }

    public async Task ForwardRequest(Stream requestStream, HttpContext context)
    {
      HttpRequest request          = context.Request;
      // Strips the application root; for example, ApplicationPath "/scada" and PathAndQuery
      // "/scada/api/tags?id=3" give "/api/tags?id=3", which TreatResponse appends to the base URI
      // as plain text.
      string relativePath          = request.Url.PathAndQuery.Substring(request.ApplicationPath.Length);
      string clientAcceptEncoding  = request.Headers["Accept-Encoding"];
      HttpClient client            = ChooseCompressingClient(clientAcceptEncoding);

      // Any method whose lowercase name contains "post" sends the request stream as a body; every
      // other method becomes a GET.
      if (request.HttpMethod.ToLower().Contains("post"))
      {
        // The using disposes the content only after TreatResponse has copied the whole backend
        // reply.
        using (StreamContent bodyStreamContent = new StreamContent(requestStream))
        {
          bodyStreamContent.Headers.ContentType = MediaTypeHeaderValue.Parse(request.ContentType);
          await TreatResponse(context, relativePath, clientAcceptEncoding, client, bodyStreamContent).ConfigureAwait(false);
        }
      }
      else
      {
        await TreatResponse(context, relativePath, clientAcceptEncoding, client, null).ConfigureAwait(false);
      }
    }

    /// <summary>
    /// Deflate wins over gzip when both are listed, so "gzip, deflate" picks the deflate client and
    /// "gzip" alone picks the gzip client; a missing header, or one naming neither, also falls back
    /// to deflate.
    /// </summary>
    private HttpClient ChooseCompressingClient(string clientAcceptEncoding)
    {
      if (clientAcceptEncoding != null)
      {
        if (clientAcceptEncoding.ToLower().Contains(DeflateEncoding))
          return m_DeflateHttpClient;
        else if (clientAcceptEncoding.ToLower().Contains(GzipEncoding))
          return m_GzipHttpClient;
      }
      return m_DeflateHttpClient;
    }

    HttpClient m_GzipHttpClient;
    HttpClient m_DeflateHttpClient;

    Uri m_BaseUri;
  }
}
