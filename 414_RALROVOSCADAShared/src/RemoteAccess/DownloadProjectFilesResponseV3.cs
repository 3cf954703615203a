/*
 * Returns zipped project files as a stream, with the name, content type, length and encoding
 * needed to send it.
 */
using RALROVO.Core2.Rest.RemoteData;
using System.IO;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
  public class DownloadProjectFilesResponseV3 : BaseResponseDataV3
  {
    public ZipProjectFilesOutput zipProjectFilesOutput;
  }

  public class ZipProjectFilesOutput
  {
    public string FileName;
    public string ContentType;
    public long ContentLength;
    public string ContentEncoding;
    public Stream FileStream;
  }
}
