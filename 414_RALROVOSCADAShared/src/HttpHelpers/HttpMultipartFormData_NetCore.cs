/*
 * Represents one part of a multipart form. It offers helpers to read an uploaded file into memory,
 * find a part by name, and parse a part's text content as a GUID.
 */
using Microsoft.AspNetCore.Http;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace RALROVO.SCADA.Shared.HttpHelpers
{
    public struct HttpMultipartFormData_NetCore
  {
    public string ContentType;
    public string Name;
    public string FileName;
    public string Content;
    public byte[] FileContent;

    public static async Task<byte[]> ReadContent(IFormFile file)
    {
      using (Stream str = file.OpenReadStream())
      {
        // Files over 10,000,000 bytes are rejected before any buffer is allocated.
        if(file.Length > 10000000)
        {
          throw new ArgumentOutOfRangeException("File too large.");
        }
        byte[] result = new byte[file.Length];
        // A single ReadAsync call may return fewer bytes than asked, so reads are looped until the
        // buffer is full or the stream ends.
        var testKolik = 0;
        int read;
        while(testKolik < result.Length && (read = await str.ReadAsync(result, testKolik, result.Length - testKolik)) > 0)
        { testKolik += read; }
        // If the stream ends early, testKolik stays short of the length and the method fails here
        // instead of returning a partly filled array.
        if(testKolik != file.Length)
        { throw new ArgumentException("Not whole file read."); }
        return result;
       
      }

    }

    public static bool TryGetHttpMultipartFormData(HttpMultipartFormData_NetCore[] inputData, string key, out HttpMultipartFormData_NetCore result)
    {
      // Matching ignores case and takes the first match, and every element needs a non-null Name.
      // Casting to the nullable type lets FirstOrDefault return null when nothing matches, which
      // tells a missing part apart from a default struct.
      var casting = inputData.Where(x => x.Name.Equals(key, StringComparison.InvariantCultureIgnoreCase)).Cast<HttpMultipartFormData_NetCore?>().FirstOrDefault();
      if(!casting.HasValue)
      {
        result = default(HttpMultipartFormData_NetCore);
        return false;
      }
      result = casting.Value;
      return true;
    }

    public static bool TryParseToGuid(HttpMultipartFormData_NetCore[] inputData, string key, out Guid guid)
    {
      if(TryGetHttpMultipartFormData(inputData, key, out HttpMultipartFormData_NetCore idPart))
      {
        // This returns false when the part exists but its Content is not a GUID, as well as when
        // no part matches.
        return Guid.TryParse(idPart.Content, out guid);        
      }
      guid = default(Guid);
      return false;
    }
  }
}
