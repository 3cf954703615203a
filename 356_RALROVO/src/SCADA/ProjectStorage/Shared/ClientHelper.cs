/*
 * Builds and parses a binary envelope made of the ASCII mark "GRFS", a 4-byte length, a UTF-8 JSON
 * request or response of that length, and then raw file bytes up to the end. On upload,
 * BuildGlobalRequestWithFileStream serialises the request and concatenates the parts, compressing
 * the file first only when the packer is Client and an algorithm is chosen. On download,
 * ParseJsonWithFileStreamResponse splits a received body back into the JSON response and a stream
 * over the trailing bytes. ProcessDownloadedFileStreamAsync then undoes the same compression and
 * returns a rewound MemoryStream. CheckFileInfo can then compare that stream's length and MD5 with
 * the expected values.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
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
        /// Reads the envelope from the start of responseBody and advances index past each part. It
        /// returns false with a message at the first failure. On success the tuple's stream is set
        /// only when Result.Code is 0; otherwise it is null. Example: a body of 4 + 4 + 10 + 50
        /// bytes whose length field reads 10 yields a read-only stream over the last 50 bytes. That
        /// stream wraps responseBody itself, so the array must not be changed while the stream is
        /// in use.
        /// </summary>
        public static bool ParseJsonWithFileStreamResponse<TGlobalResponseData>(
            byte[] responseBody,
            out Tuple<GlobalResponse<TGlobalResponseData>, MemoryStream> globalResponseAndStream,
            out string error) {
            error = null;
            globalResponseAndStream = null;
            int index = 0;
            byte[] body = responseBody;
            MemoryStream fileResponse = null;
            byte[] startingMark = Encoding.ASCII.GetBytes("GRFS");
            byte[] potentialStartingMark = new byte[startingMark.Length];
            if (index + potentialStartingMark.Length > body.Length) {
                error = $"Content is too short. Cannot read starting mark of GlobalRequest.";
                return false;
            }
            Array.Copy(body, index, potentialStartingMark, 0, potentialStartingMark.Length);
            index += potentialStartingMark.Length;
            if (!startingMark.SequenceEqual(potentialStartingMark)) {
                error = "Content does not start with expected mark.";
                return false;
            }
            // get GlobalResponse
            if (index + 4 > body.Length) {
                error = "Content is too short. Cannot read length (size of 4 B) of GlobalResponse.";
                return false;
            }
            // BitConverter reads in the machine's byte order, the same order BitConverter.GetBytes
            // uses when building a request. On a little-endian machine, bytes 0A 00 00 00 give 10.
            var lengthOfGlobalResponse = BitConverter.ToUInt32(body, index);
            index += 4;
            // Rejecting lengths above Int32.MaxValue keeps the array size and the (int) cast below
            // in range.
            if (lengthOfGlobalResponse > Int32.MaxValue) {
                error = "Client does not support length of GlobalResponse bigger than Int32.MaxValue.";
                return false;
            }
            // index is int and the length is uint, so the sum is computed as long and cannot wrap
            // around.
            if (index + lengthOfGlobalResponse > body.Length) {
                error = $"Content is too short. Cannot read GlobalResponse (size of {lengthOfGlobalResponse} B).";
                return false;
            }
            byte[] globalResponseBytes = new byte[lengthOfGlobalResponse];
            Array.Copy(body, index, globalResponseBytes, 0, lengthOfGlobalResponse);
            index += (int)lengthOfGlobalResponse;
            string globalResponseJson = Encoding.UTF8.GetString(globalResponseBytes);
            var globalResponse = JsonConvert.DeserializeObject<GlobalResponse<TGlobalResponseData>>(globalResponseJson);
            // validate GlobalResponse
            if (globalResponse == null || globalResponse.Result == null) {
                error = $"GlobalResponse or its Result part not found.";
                return false;
            }
            // get file stream
            if (globalResponse.Result.Code == 0) {
                if (globalResponse.Data == null) {
                    error = $"Data of GlobalResponse cannot be empty.";
                    return false;
                }
                // The remaining byte count may be zero, which gives an empty stream rather than an
                // error.
                var lengthOfFileStream = body.Length - index;
                fileResponse = new MemoryStream(body, index, lengthOfFileStream, writable: false);
            }
            globalResponseAndStream = new Tuple<GlobalResponse<TGlobalResponseData>, MemoryStream>(globalResponse, fileResponse);
            return true;
        }

        /// <summary>
        /// Produces the upload body in the exact order the parser expects: mark, length, JSON,
        /// file. The JSON is indented and ends with "\r\n", and the length counts its UTF-8 bytes
        /// including those two. Example: 98 bytes of JSON plus CRLF gives 100, written as 64 00 00
        /// 00 on a little-endian machine.
        /// </summary>
        public static async Task<Stream> BuildGlobalRequestWithFileStream<TGlobalRequestData>(
            this GlobalRequest<TGlobalRequestData> globalRequest,
            Stream fileStream,
            FilePacker filePacker,
            FilePackerAlg filePackerAlg
            ) {
            MemoryStream startingMark = new MemoryStream(Encoding.ASCII.GetBytes("GRFS"));
            string jsonContent = JsonConvert.SerializeObject(globalRequest, Formatting.Indented) + "\r\n";
            byte[] jsonContentBytes = Encoding.UTF8.GetBytes(jsonContent);
            int jsonLength = jsonContentBytes.Length;
            byte[] jsonLengthBytes = BitConverter.GetBytes((UInt32)jsonLength);
            MemoryStream jsonLengthStream = new MemoryStream(jsonLengthBytes);
            MemoryStream jsonStream = new MemoryStream(jsonContentBytes);
            // The file part is compressed here when required, before it is placed behind the JSON;
            // otherwise the caller's stream is used as is.
            Stream prepFileStream = await PrepareFileStreamToUploadAsync(fileStream, filePacker, filePackerAlg);
            Stream fileContentStream = prepFileStream;
            ConcatenatedStream result = new ConcatenatedStream(startingMark, jsonLengthStream, jsonStream, fileContentStream);
            return result;
        }

        /// <summary>
        /// Copies from the stream's current position to its end in 16 KiB chunks into a new array.
        /// The loop stops after the first read that returns 0, and writing that empty chunk adds
        /// nothing.
        /// </summary>
        public static byte[] StreamToByteArray(Stream stream) {
            int bufferSize = 16 * 1024;
            byte[] arrayBuffer = new byte[bufferSize];
            using (MemoryStream ms = new MemoryStream()) {
                int read;
                do {
                    read = stream.Read(arrayBuffer, 0, bufferSize);
                    ms.Write(arrayBuffer, 0, read);
                } while (read > 0);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Compression happens only for the Client packer with an algorithm other than None. Every
        /// other case returns the source stream itself, not a copy.
        /// </summary>
        private static async Task<Stream> PrepareFileStreamToUploadAsync(Stream source, FilePacker packer, FilePackerAlg alg) {
            Stream result;
            if (packer == FilePacker.Client && alg != FilePackerAlg.None) {
                Stream compressStream = await CompressStreamAsync(source, alg);
                result = compressStream;
            } else {
                result = source;
            }
            return result;
        }

        /// <summary>
        /// Reads the source from its current position. leaveOpen lets disposing the compressor
        /// write its final block while the MemoryStream stays usable.
        /// </summary>
        private static async Task<Stream> CompressStreamAsync(Stream source, FilePackerAlg alg) {
            MemoryStream outputStream = new MemoryStream();
            using (Stream compressStream = CreateCompressStream(outputStream, alg)) {
                await source.CopyToAsync(compressStream);
                await compressStream.FlushAsync();
            }
            // The rewind comes after the using block because the compressed data is complete only
            // once the compressor is disposed.
            outputStream.Position = 0;
            return outputStream;
        }

        /// <summary>
        /// Maps Deflate and GZip to the lowercase names "deflate" and "gzip". None and any unknown
        /// value give null.
        /// </summary>
        public static string PackerAlgAsEncoding(this FilePackerAlg alg) {
            switch (alg) {
                case FilePackerAlg.Deflate:
                    return "deflate";
                case FilePackerAlg.GZip:
                    return "gzip";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Uses CompressionLevel.Fastest. None throws here, which is why
        /// PrepareFileStreamToUploadAsync never calls it with None.
        /// </summary>
        private static Stream CreateCompressStream(MemoryStream outputStream, FilePackerAlg alg) {
            switch (alg) {
                case FilePackerAlg.Deflate:
                    return new DeflateStream(outputStream, CompressionLevel.Fastest, leaveOpen: true);
                case FilePackerAlg.GZip:
                    return new GZipStream(outputStream, CompressionLevel.Fastest, leaveOpen: true);
                case FilePackerAlg.None:
                    throw new NotSupportedException($"Compression algorithm '{alg}' is invalid for client packer.");
                default:
                    throw new NotSupportedException($"Unknown compression algorithm '{alg}'.");
            }
        }

        /// <summary>
        /// Uses the same condition as the upload path, so a file is decompressed only when the
        /// Client packer compressed it. Both branches return a new MemoryStream at position 0. The
        /// plain branch copies from the source's current position without rewinding it.
        /// </summary>
        public static async Task<MemoryStream> ProcessDownloadedFileStreamAsync(this Stream source, FilePacker packer, FilePackerAlg alg) {
            if (packer == FilePacker.Client && alg != FilePackerAlg.None) {
                MemoryStream resultStream = await DecompressStreamAsync(source, alg);
                return resultStream;
            } else {
                MemoryStream result = new MemoryStream();
                await source.CopyToAsync(result);
                result.Position = 0;
                return result;
            }
        }

        /// <summary>
        /// These streams are created without leaveOpen, so disposing them in DecompressStreamAsync
        /// also disposes the source.
        /// </summary>
        private static Stream CreateDecompressStream(Stream source, FilePackerAlg alg) {
            switch (alg) {
                case FilePackerAlg.Deflate:
                    return new DeflateStream(source, CompressionMode.Decompress);
                case FilePackerAlg.GZip:
                    return new GZipStream(source, CompressionMode.Decompress);
                case FilePackerAlg.None:
                    throw new NotSupportedException($"Compression algorithm '{alg}' is invalid for client packer.");
                default:
                    throw new NotSupportedException($"Unknown compression algorithm '{alg}'.");
            }
        }

        private static async Task<MemoryStream> DecompressStreamAsync(Stream source, FilePackerAlg alg) {
            // A seekable source is rewound so that decompression starts at its first byte. A
            // non-seekable one is read from wherever it stands.
            if (source.CanSeek) {
                source.Position = 0;
            }
            MemoryStream target = new MemoryStream();
            using (Stream decompressStream = CreateDecompressStream(source, alg)) {
                await decompressStream.CopyToAsync(target);
            }
            target.Position = 0;
            return target;
        }

        /// <summary>
        /// Returns null instead of reading Length, which non-seekable streams cannot report.
        /// </summary>
        public static long? ComputeStreamLength(this Stream stream) {
            if (!stream.CanSeek) {
                return null;
            } else {
                return stream.Length;
            }
        }

        /// <summary>
        /// Hashes from the current position to the end and restores the position in finally, even
        /// if hashing throws. The result is lowercase hex. Non-seekable streams give null.
        /// </summary>
        public static string ComputeStreamMd5(this Stream stream) {
            if (stream.CanSeek) {
                long originalPosition = stream.Position;
                try {
                    using (MD5 hashAlg = MD5.Create()) {
                        byte[] hash = hashAlg.ComputeHash(stream);
                        // Format as hex
                        var hex = new StringBuilder(capacity: 32);
                        for (int i = 0; i < hash.Length; i++) {
                            hex.Append(hash[i].ToString("x2"));
                        }
                        return hex.ToString();
                    }
                } finally {
                    stream.Position = originalPosition;
                }
            } else {
                return null;
            }
        }

        /// <summary>
        /// Checks length first and then MD5, stopping at the first mismatch. A MemoryStream is
        /// seekable, so neither computed value is null. The MD5 covers only bytes from the current
        /// position onward, and the string comparison is case-sensitive, so the expected hash must
        /// be lowercase hex.
        /// </summary>
        public static bool CheckFileInfo(this MemoryStream fileStream, LoadFileCheckInfo checkFileInfo, out string error) {
            error = null;
            long? length = ComputeStreamLength(fileStream);
            if (checkFileInfo.OriginalLength != length) {
                error = $"Unexpected length ({checkFileInfo.OriginalLength} vs {length}";
                return false;
            }
            string checksum = ComputeStreamMd5(fileStream);
            if (checkFileInfo.OriginalMd5 != checksum) {
                error = $"Unexpected MD5 ({checkFileInfo.OriginalMd5} vs {checksum}";
                return false;
            }
            return true;
        }

    }

}
