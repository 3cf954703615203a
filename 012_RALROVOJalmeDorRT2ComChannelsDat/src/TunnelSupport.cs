/*
 * Implements the tunnel signaling protocol, where each frame is a 4-byte header (version,
 * function, big-endian body length) followed by a JSON body. CreateUseChannelIdRequest fills a
 * caller's buffer with a request frame. WriteRequestAndReadSignalingFrame sends it and reads the
 * reply with ReadSignalingFrame, which parses the header and passes the body to SignalingFrame to
 * deserialize into a UseChannelIdResponse. The caller's buffer is reused for the reply header.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;

namespace RALROVO.JalmeDor.RT2Com.Channels.DataSpy
{
    /// <summary>
    /// This class contains generic support for the tunnel signaling protocol.
    /// </summary>
    [Obsolete("po prechodu na .net core referencovat DS DLL")]
    internal static class TunnelSupport
    {
        [Flags]
        public enum SignalingFunction : byte
        {
            /// <summary>
            /// A reply carries the request function ORed with ResponseMask (0x84) or with ErrorMask
            /// (0x44).
            /// </summary>
            UseChannelId = 0x04,
            ResponseMask = 0x80,
            ErrorMask = 0x40
        }

        public struct SignalingFrame
        {
            public byte Version;
            public SignalingFunction Function;
            public object Message;

            public T GetMessage<T>() where T : class { return Message as T; }

            /// <summary>
            /// Only the two use-channel-id replies have a body type; any other function throws,
            /// even when the frame has a body.
            /// </summary>
            internal void DeserializeMessage(byte[] buffer)
            {
                switch (Function)
                {
                    case SignalingFunction.UseChannelId | SignalingFunction.ErrorMask:
                    case SignalingFunction.UseChannelId | SignalingFunction.ResponseMask:
                        Message = DeserializeMessage<UseChannelIdResponse>(buffer);
                        break;
                    default:
                        throw new ArgumentException($"Invalid function {Function}");
                }
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private T DeserializeMessage<T>(byte[] buffer)
            {
                using (var stream = new MemoryStream(buffer))
                {
                    var serializer = new DataContractJsonSerializer(typeof(T));
                    return (T)serializer.ReadObject(stream);
                }
            }
        }

        public static async Task<SignalingFrame> ReadSignalingFrame(Stream stream, byte[] buffer, int offset, ushort maxOffset)
        {
            // Fixed 4 byte header
            int totalLength = 0;
            // ReadAsync may return fewer bytes than asked for, so this loops until all four header
            // bytes have arrived. A read of zero bytes means the stream ended, and it throws.
            do
            {
                var length = await stream.ReadAsync(buffer, offset + totalLength, 4 - totalLength);
                if (length == 0)
                {
                    throw new ArgumentException("Socket closed");
                }
                totalLength += length;

            } while (totalLength < 4);

            // The length is big-endian: bytes 0x01, 0x2C give 300.
            var dataLength = (ushort)((buffer[offset + 2] << 8) + buffer[offset + 3]);
            var frame = new SignalingFrame
            {
                Version = buffer[offset],
                Function = (SignalingFunction)buffer[offset + 1],
            };

            // Read the body
            if (dataLength > 0)
            {
                // With a zero length no body is read and Message stays null. The body gets its own
                // array of exactly that length, so the caller's buffer holds only the header.
                var responseBuffer = new byte[dataLength];
                totalLength = 0;
                do
                {
                    var length = await stream.ReadAsync(responseBuffer, totalLength, dataLength - totalLength);
                    if (length == 0)
                    {
                        throw new ArgumentException("Socket closed");
                    }
                    totalLength += length;

                } while (totalLength < dataLength);

                frame.DeserializeMessage(responseBuffer);
            }

            return frame;
        }

        public static async Task<SignalingFrame> WriteRequestAndReadSignalingFrame(Stream stream, byte[] buffer, int offset, int length, ushort maxOffset)
        {
            // The reply header is read into the same buffer at the same offset, which overwrites
            // the start of the request.
            await stream.WriteAsync(buffer, offset, length);
            return await ReadSignalingFrame(stream, buffer, offset, maxOffset);
        }

        public static int CreateUseChannelIdRequest(byte[] buffer, int offset, ushort maxOffset, string channelId, string userName, string password)
        {
            buffer[offset] = 0x01;      // Version 1
            buffer[offset + 1] = 0x04;  // function "useChannelId"
            // The values are escaped and placed in a fixed JSON template; invariant culture keeps
            // the formatting independent of the host locale.
            var text = string.Format(CultureInfo.InvariantCulture,
@"{{""identification"":{{""channelId"":""{0}"",""credentials"":{{""user"":""{1}"",""password"":""{2}""}}}}}}", EscapeJson(channelId), EscapeJson(userName), EscapeJson(password));
            // The body starts after the 4-byte header; if the encoded text does not fit in the
            // buffer, Encoding.GetBytes throws ArgumentException.
            var length = Encoding.UTF8.GetBytes(text, 0, text.Length, buffer, offset + 4);
            // The length is stored big-endian: for a 300-byte body, bytes 2 and 3 become 0x01 and
            // 0x2C, and the method returns 304.
            buffer[offset + 2] = (byte)(length >> 8);
            buffer[offset + 3] = (byte)(length & 0xff);
            return length + 4;
        }

        private static string EscapeJson(string value)
        {
            // Backslashes are doubled first, so the backslash added in front of each quote is not
            // doubled again; a"b becomes a\"b.
            return value == null ? string.Empty : value.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }
    }

    [DataContract]
    internal struct UseChannelIdResponse
    {
        /// <summary>
        /// The JSON member is read as text and mapped to the enum; the four known names match
        /// without regard to case, and the getter writes the enum name.
        /// </summary>
        [DataMember(Name = "authenticationResult")]
        private string AuthenticationResultText
        {
            get
            {
                return AuthenticationResult.ToString();
            }
            set
            {
                switch (value.ToLowerInvariant())
                {
                    case "ok":
                        AuthenticationResult = AuthenticationResult.OK;
                        break;

                    case "invalidchannelid":
                        AuthenticationResult = AuthenticationResult.InvalidChannelId;
                        break;

                    case "invalidcredentials":
                        AuthenticationResult = AuthenticationResult.InvalidCredentials;
                        break;

                    case "targetnotavailable":
                        AuthenticationResult = AuthenticationResult.TargetNotAvailable;
                        break;

                    default:
                        AuthenticationResult = (AuthenticationResult)((byte)AuthenticationResult - 1);
                        break;
                }
            }
        }

        public AuthenticationResult AuthenticationResult { get; set; }
    }
}
