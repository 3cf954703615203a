/*
 * Builds and parses a "GRFS" binary frame that carries a JSON global request or response together
 * with file content, and packs or unpacks that content with Deflate or GZip. A frame is the four
 * ASCII bytes "GRFS", a 4-byte length written by BitConverter (so in the host's byte order), that
 * many bytes of UTF-8 JSON, and then the file bytes up to the end.
 * BuildGlobalRequestWithFileStream writes this layout for uploads and
 * ParseJsonWithFileStreamResponse reads it back from responses. Compression happens only when the
 * packer is the client. The remaining helpers read a stream into bytes and compare its length and
 * MD5 with expected values.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using RALROVO.Core.IO;
using RALROVO.Core.Rest.RemoteData;
using Newtonsoft.Json;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
    public static class ClientHelper
    {
        /// <summary>
        /// This sub-helper handles inner structure like "GRFS"GlobalRequest(GlobalResponse)File(fileContentStream).
        /// </summary>
        public static bool ParseJsonWithFileStreamResponse<TGlobalResponseData>(
            byte[] responseBody,
            out Tuple<GlobalResponse<TGlobalResponseData>,MemoryStream> globalResponseAndStream,
            out string error)
        {
            error = null;
            globalResponseAndStream = null;

            // start is the read cursor; before each section is copied, start plus the section size
            // is compared with the buffer length, so a truncated body returns false with an error
            // instead of throwing.
            int start = 0;
            byte[] parseBuffer = responseBody;
            MemoryStream fileContentStream = null;

            // Get and compare starting mark.
            byte[] startingMark = Encoding.ASCII.GetBytes("GRFS");
            byte[] startingMarkOfResponse = new byte[startingMark.Length];
            if (start + startingMarkOfResponse.Length > parseBuffer.Length)
            {
                error = "Content is too short. Cannot read starting mark of GlobalRequest.";
                return false;
            }
            Array.Copy(parseBuffer, start, startingMarkOfResponse, 0, startingMarkOfResponse.Length);
            start += startingMarkOfResponse.Length;
            // SequenceEqual compares byte by byte, so any other 4-byte prefix, such as lowercase
            // "grfs", is rejected.
            if (!startingMark.SequenceEqual(startingMarkOfResponse))
            {
                error = "Content does not start with expected mark.";
                return false;
            }

            // Get GlobalResponse length.
            if (start + 4 > parseBuffer.Length)
            {
                error = "Content is too short. Cannot read length (size of 4 B) of GlobalResponse.";
                return false;
            }
            // BitConverter uses the host byte order, the same order
            // BuildGlobalRequestWithFileStream writes with BitConverter.GetBytes; on a
            // little-endian host the bytes 2A 00 00 00 give 42.
            int globalResponseLengthInBuffer = (int)BitConverter.ToUInt32(parseBuffer, start);
            start += 4;
            if(globalResponseLengthInBuffer > Int32.MaxValue)
            {
                error = "Client does not support length of GlobalResponse bigger than Int32.MaxValue.";
                return false;
            }

            // Get GlobalResponse.
            if (start + globalResponseLengthInBuffer > parseBuffer.Length)
            {
                error = $"Content is too short. Cannot read GlobalResponse (size of {globalResponseLengthInBuffer} B).";
                return false;
            }
            // With a 42-byte JSON section, bytes 8 to 49 are copied and decoded as UTF-8, and
            // start becomes 50.
            byte[] globalResponseJsonInBuffer = new byte[globalResponseLengthInBuffer];
            Array.Copy(parseBuffer, start, globalResponseJsonInBuffer, 0, globalResponseLengthInBuffer);
            start += globalResponseLengthInBuffer;
            GlobalResponse<TGlobalResponseData> globalResponse =
                JsonConvert.DeserializeObject<GlobalResponse<TGlobalResponseData>>(
                    Encoding.UTF8.GetString(globalResponseJsonInBuffer));
            if (globalResponse == null || globalResponse.Result == null)
            {
                error = "GlobalResponse or its Result part not found.";
                return false;
            }

            //File content is present only for OK result.
            if (globalResponse.Result.Code == RALROVO.Core.ResultCode.OK)
            {
                if (globalResponse.Data == null)
                {
                    error = "Data of GlobalResponse cannot be empty.";
                    return false;
                }

                // Copy rest of the binary buffer into fileContentStream.
                int restLength = parseBuffer.Length - start;
                // This MemoryStream wraps the rest of responseBody without copying and is
                // read-only, so responseBody must stay unchanged while the stream is in use; an OK
                // body with no trailing bytes gives an empty stream.
                fileContentStream = new MemoryStream(parseBuffer, start, restLength, false);
            }

            globalResponseAndStream = new Tuple<GlobalResponse<TGlobalResponseData>, MemoryStream>(globalResponse, fileContentStream);
            return true;
        }

        /// <summary>
        /// The JSON is indented and ends with CRLF, and the length prefix counts its UTF-8 bytes,
        /// CRLF included, not characters; a 300-byte JSON gives 2C 01 00 00 on a little-endian
        /// host. The four parts are handed to ConcatenatedStream in frame order.
        /// </summary>
        public static async Task<Stream> BuildGlobalRequestWithFileStream<TGlobalRequestData>(
            GlobalRequest<TGlobalRequestData> globalRequest, Stream fileStream, FilePacker filePacker, FilePackerAlg filePackerAlg)
        {
            MemoryStream startingMark = new MemoryStream(Encoding.ASCII.GetBytes("GRFS"));
            string json = JsonConvert.SerializeObject(globalRequest, Formatting.Indented) + "\r\n";
            byte[] globalRequestAsBytes = Encoding.UTF8.GetBytes(json);
            byte[] lengthAsBytes = BitConverter.GetBytes((uint)globalRequestAsBytes.Length);
            MemoryStream jsonLengthStream = new MemoryStream(lengthAsBytes);
            MemoryStream jsonStream = new MemoryStream(globalRequestAsBytes);
            Stream fileContentStream = await PrepareFileStreamToUploadAsync(fileStream, filePacker, filePackerAlg);
            Stream result = new ConcatenatedStream(startingMark, jsonLengthStream, jsonStream, fileContentStream);
            return result;
        }

        /// <summary>
        /// Reads from the current position in chunks of up to 16 KB until Read returns 0, so a
        /// stream already at its end gives an empty array.
        /// </summary>
        public static byte[] StreamToByteArray(Stream stream)
        {
            const int bufferSize = 16 * 1024;
            byte[] buff = new byte[bufferSize];

            using (MemoryStream ms = new MemoryStream())
            {
                int readBytes;
                do
                {
                    readBytes = stream.Read(buff, 0, bufferSize);
                    ms.Write(buff, 0, readBytes);
                } while (readBytes > 0);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Compresses into memory only when the client is the packer and an algorithm is chosen;
        /// otherwise the caller's stream is passed on unchanged.
        /// </summary>
        private static async Task<Stream> PrepareFileStreamToUploadAsync(Stream source, FilePacker packer, FilePackerAlg alg)
        {
            Stream result;
            if (packer == FilePacker.Client && alg != FilePackerAlg.None)
            {
                result = await CompressStreamAsync(source, alg);
            }
            else //Let Server to pack the stream.
            {
                // Highly recommended to pre-compress huge data because Transfer-Encoding chunked
                // (or similar usage of Stream) needs to cache data for retry in case of any error.
                // Client is much more capable of keeping such big data in RAM than the Server.
                result = source;
            }
            return result;
        }

        private static async Task<Stream> CompressStreamAsync(Stream source, FilePackerAlg alg)
        {
            MemoryStream outputStream = new MemoryStream();
            // The compressor is opened with leaveOpen true, so disposing it at the end of this
            // block finishes the compressed data while outputStream stays usable; reading it
            // before then would give incomplete data.
            using (var compressStream = CreateCompressStream(outputStream, alg))
            {
                await source.CopyToAsync(compressStream);
                await compressStream.FlushAsync();
            }
            // Rewinds so that the caller reads the compressed bytes from the start.
            outputStream.Position = 0;
            return outputStream;
        }

        /// <summary>
        /// Maps the algorithm to an HTTP content-coding token, e.g. GZip gives "gzip"; None and
        /// unknown values give null.
        /// </summary>
        public static string PackerAlgAsEncoding(FilePackerAlg alg)
        {
            switch (alg)
            {
                case FilePackerAlg.Deflate:
                    return "deflate";
                case FilePackerAlg.GZip:
                    return "gzip";
                default:
                    return null;
            }
        }

        private static Stream CreateCompressStream(MemoryStream outputStream, FilePackerAlg alg)
        {
            switch (alg)
            {
                case FilePackerAlg.Deflate:
                    return new DeflateStream(outputStream, CompressionLevel.Fastest, true);
                case FilePackerAlg.GZip:
                    return new GZipStream(outputStream, CompressionLevel.Fastest, true);
                case FilePackerAlg.None:
                    throw new NotSupportedException($"Compression algorithm '{alg}' is invalid for client packer.");
                default:
                    throw new NotSupportedException($"Unknown compression algorithm '{alg}'.");
            }
        }

        /// <summary>
        /// Unpack if needed the stream.
        /// </summary>
        public static async Task<MemoryStream> ProcessDownloadedFileStreamAsync(Stream source, FilePacker packer, FilePackerAlg alg)
        {
            // Uses the same packer and algorithm rule as uploads; either way the caller gets its
            // own MemoryStream positioned at 0, filled from the source's current position.
            if (packer == FilePacker.Client && alg != FilePackerAlg.None)
            {
                return await DecompressStreamAsync(source, alg);
            }
            //Client will unpack the stream by itself if needed.
            MemoryStream result = new MemoryStream();
            await source.CopyToAsync(result);
            result.Position = 0;
            return result;
        }

        /// <summary>
        /// The default leaveOpen is false, so disposing the returned stream in
        /// DecompressStreamAsync also disposes source.
        /// </summary>
        private static Stream CreateDecompressStream(Stream source, FilePackerAlg alg)
        {
            switch (alg)
            {
                case FilePackerAlg.Deflate:
                    return new DeflateStream(source, CompressionMode.Decompress);
                case FilePackerAlg.GZip:
                    return new GZipStream(source, CompressionMode.Decompress);
                case FilePackerAlg.None:
                    throw new NotSupportedException(
                            $"Compression algorithm '{alg}' is invalid for client packer.");
                default:
                    throw new NotSupportedException($"Unknown compression algorithm '{alg}'.");
            }
        }

        private static async Task<MemoryStream> DecompressStreamAsync(Stream source, FilePackerAlg alg)
        {
            // A seekable source is rewound so decompression starts at its first byte even if it
            // was read before; a non-seekable one is read from where it is.
            if(source.CanSeek)
            {
                source.Position = 0;
            }
            MemoryStream target = new MemoryStream();
            using (var decompressStream = CreateDecompressStream(source, alg))
            {
                await decompressStream.CopyToAsync(target);
            }
            target.Position = 0;
            return target;
        }

        /// <summary>
        /// Returns null instead of throwing, and CheckFileInfo treats null as a mismatch unless the
        /// expected length is also null.
        /// </summary>
        public static long? ComputeStreamLength(Stream stream)
        {
            if (stream.CanSeek)
            {
                return stream.Length;
            }
            return null; //Stream is not seekable. Length cannot be obtained here.
        }

        /// <summary>
        /// Hashes from the current position to the end, then restores the position in finally even
        /// if hashing throws. Each byte becomes two lowercase hex digits, e.g. 0x0A gives "0a", so
        /// the result has 32 characters.
        /// </summary>
        public static string ComputeStreamMd5(Stream stream)
        {
            if (stream.CanSeek)
            {
                long originalPosition = stream.Position;
                try
                {
                    using (MD5 md5 = MD5.Create())
                    {
                        byte[] hash = md5.ComputeHash(stream);
                        // Build the final string by converting each byte
                        StringBuilder sb = new StringBuilder(32);
                        for (int i = 0; i < hash.Length; i++)
                        {
                            sb.Append(hash[i].ToString("x2"));
                        }
                        return sb.ToString();
                    }
                }
                finally
                {
                    stream.Position = originalPosition;
                }
            }
            return null; //Stream is not seekable. Md5 cannot be obtained here.
        }


        /// <summary>
        /// Length is compared first, then MD5, stopping at the first mismatch; the string
        /// comparison is ordinal and case-sensitive, so the expected MD5 must be lowercase hex. The
        /// stream should be at position 0 for the hash to cover the whole file.
        /// </summary>
        public static bool CheckFileInfo(MemoryStream fileStream, LoadFileCheckInfo checkFileInfo, out string error)
        {
            error = null;
            long? actualLength = ClientHelper.ComputeStreamLength(fileStream);
            if (checkFileInfo.OriginalLength != actualLength)
            {
                error = $"Unexpected length ({checkFileInfo.OriginalLength} vs {actualLength}";
                return false;
            }
            string actualMd5 = ClientHelper.ComputeStreamMd5(fileStream);
            if (checkFileInfo.OriginalMd5 != actualMd5)
            {
                error = $"Unexpected MD5 ({checkFileInfo.OriginalMd5} vs {actualMd5}";
                return false;
            }
            return true;
        }
    }
}
