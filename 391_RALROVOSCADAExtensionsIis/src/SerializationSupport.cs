/*
 * Shared helpers for handlers that read a serialized request body and write a JSON or XML reply.
 * PreprocessRequest deserializes the input, rewinds the input stream and passes both the object
 * and the stream to a callback. WriteResponse picks a writer from the "format" parameter,
 * optionally wraps the output in deflate or gzip, and runs a caller-supplied serializer. Any
 * exception it catches becomes an error document. One static JsonSerializationCache backs both
 * default deserialization and Serialize, so every request in the process shares it.
 */
using RALROVO.Core.Persistence.Json;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SCADA.Shared.RemoteAccess;
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Security.Authentication;
using System.Threading.Tasks;
using System.Web;

namespace RALROVO.SCADA.Extensions.Iis
{
  public static class SerializationSupport
  {
    private const string FormatParameterExcpetionText     = "Parameter format must be correctly specified.";
    private const string ReqFormatParameterExcpetionText  = "Parameter reqFormat must be correctly specified.";

    /// <summary>
    /// An empty or missing format means JSON; otherwise only "json" or "xml", in any letter case,
    /// are accepted, and anything else throws ArgumentException.
    /// </summary>
    private static void CheckReqParams(Stream requestStream, string respFormat, out DataTransmissionFormat responseFormat)
    {
      if (requestStream == null)
        throw new ArgumentNullException("request");

      if (string.IsNullOrEmpty(respFormat))
        respFormat = "json";

      switch (respFormat.ToLower())
      {
        case "json":
          responseFormat = DataTransmissionFormat.Json; break;
        case "xml":
          responseFormat = DataTransmissionFormat.Xml; break;
        default:
          throw new ArgumentException(FormatParameterExcpetionText);
      }
    }

    /// <summary>
    /// The response format is checked first, so a bad one throws before the request type is
    /// examined. The request type matches by substring: "application/json; charset=utf-8" gives
    /// Json and "text/xml" gives Xml, while "application/xml" throws.
    /// </summary>
    private static void CheckReqParams(Stream requestStream, string reqFormatAsMime, string respFormat, out DataTransmissionFormat requestFormat, out DataTransmissionFormat responseFormat)
    {
      CheckReqParams(requestStream, respFormat, out responseFormat);

      if (string.IsNullOrEmpty(reqFormatAsMime))
        reqFormatAsMime = "application/json";

      reqFormatAsMime = reqFormatAsMime.ToLower();

      if (reqFormatAsMime.Contains("application/json"))
        requestFormat = DataTransmissionFormat.Json;
      else if (reqFormatAsMime.Contains("text/xml"))
        requestFormat = DataTransmissionFormat.Xml;
      else
        throw new ArgumentException(ReqFormatParameterExcpetionText);
    }

    private static JsonSerializationCache m_SerializationCache = new JsonSerializationCache();

    private static Stream RespondWithError(HttpContext context, Exception exc, bool xmlFormat)
    {
        // Only InvalidCredentialException maps to 401; every other exception yields 400.
        HttpStatusCode  respCode   = exc is InvalidCredentialException ? HttpStatusCode.Unauthorized : HttpStatusCode.BadRequest;
      context.Response.StatusCode  = (int)respCode;
      context.Response.ContentType = xmlFormat ? "text/xml" : "application/json";

      MemoryStream       respStream = new MemoryStream(256);
      IWriter            writer     = xmlFormat ? (IWriter)new RalrovoXmlSerializer(respStream, null) : new RalrovoJsonSerializer(respStream, null);

      writer.WriteRoot("http://dev.vendor.example/scada/error-reporting", "errorResult", new ErrorResult(exc));

      // Rewound so the caller's CopyTo starts from the first byte of the error document.
      respStream.Position = 0;

      return respStream;
    }

    public static Task PreprocessRequest<T>(HttpContext context, ProcessRequestCallback<T> processCallback)
    {
      return PreprocessRequest(context, stream => m_SerializationCache.Deserialize<T>(stream), processCallback);
    }

    public static async Task PreprocessRequest<T>(HttpContext context, Func<Stream, T> deserializeEngine, ProcessRequestCallback<T> processCallback)
    {
      T request     = deserializeEngine(context.Request.InputStream);
      HttpRequest hr= context.Request;

      // Rewinds only when the deserializer read to the end, so the callback can read the raw body
      // again, for instance to forward it. A stream left part-way is passed on at its current
      // position.
      if (hr.InputStream.Position >= hr.InputStream.Length)
        hr.InputStream.Position = 0;

      await processCallback(context, hr.InputStream, request).ConfigureAwait(false);
    }

    private static void ModifyResponseFilters(HttpContext context)
    {
      string acceptEncoding    = context.Request.Headers["Accept-Encoding"];
      HttpResponse response    = context.Response;
      string              encoding = null;

      if (!string.IsNullOrEmpty(acceptEncoding))
      {
        acceptEncoding            = acceptEncoding.ToLower();

        if (acceptEncoding.Contains("deflate"))
        {
          // Replacing Filter routes later writes to the output through the compressor; deflate is
          // chosen over gzip when the caller accepts both.
          response.Filter         = new DeflateStream(response.Filter, CompressionLevel.Optimal);
          encoding                = "deflate";
        }
        else if (acceptEncoding.Contains("gzip"))
        {
          response.Filter         = new GZipStream(response.Filter, CompressionLevel.Optimal);
          encoding                = "gzip";
        }
      }

      // Headers are set only when a compressor was installed; an Accept-Encoding naming neither
      // scheme leaves the response uncompressed and unlabelled.
      if (encoding != null)
      {
        response.Headers["Content-Encoding"] = encoding;
        response.AppendHeader("Vary", "Content-Encoding");
      }
    }

    public static void WriteResponse(HttpContext context, bool compress, Action<IWriter, Stream> serializeEngine)
    {
      bool   xmlFormat       = false;

      try
      {
        // An absent parameter gives "xml", but an empty value such as "format=" is not null. It
        // reaches CheckReqParams as empty and selects JSON.
        string                      outputFormat = context.Request.Params["format"] ?? "xml";

        DataTransmissionFormat      responseFormat;
        // The input stream is passed here only for its null check.
        CheckReqParams(context.Request.InputStream, outputFormat, out responseFormat);

        Stream              responseStream = context.Response.OutputStream;
        IWriter             writer;

        switch (responseFormat)
        {
          case DataTransmissionFormat.Json:
            context.Response.ContentType = "application/json";
            writer                       = new RalrovoJsonSerializer(responseStream, null);
            break;

          default:
            context.Response.ContentType = "text/xml";
            // Set before serializing so an exception thrown later is reported as XML too. If
            // format validation itself fails, the flag is still false and the error goes out as
            // JSON; for example, format=yaml produces a 400 JSON error.
            xmlFormat                    = true;
            writer                       = new RalrovoXmlSerializer(responseStream, null);
            break;
        }

        // The filter goes in after the writer is built but before anything is written, so an error
        // body written in catch also passes through it.
        if (compress)
          ModifyResponseFilters(context);

        serializeEngine(writer, responseStream);
      }
      catch (Exception exc)
      {
        RespondWithError(context, exc, xmlFormat).CopyTo(context.Response.OutputStream);
      }
      finally
      {
        // Runs on both the success and the error path, so headers and any buffered body are sent
        // before returning.
        context.Response.Flush();
      }
    }

    internal static void Serialize<T>(Stream stream, T request, bool setPositionToSerializationStart)
    {
      // The start position is kept so that, when asked, the stream is rewound to the first byte
      // just written and the caller can read back exactly the serialized object.
      long currentPosition   = stream.Position;
      m_SerializationCache.Serialize(stream, request);

      if (setPositionToSerializationStart)
        stream.Position = currentPosition;
    }

    internal enum DataTransmissionFormat
    {
      Json, Xml
    };
    
  }
}
