/*
 * Represents one signaling protocol frame: a version, a function code and a typed message body.
 * DeserializeMessage picks a message class from Function and parses the raw JSON bytes into
 * Message using the signaling serializer options. Callers then get the body back through
 * GetMessage as the type they expect.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace RALROVO.DataSpy.Server.Shared
{
    public struct SignalingFrame
    {
        public byte Version;
        public SignalingFunction Function;
        public object Message;
        

        /// <summary>
        /// Returns null when Message is not of type T, without throwing.
        /// </summary>
        public T? GetMessage<T>() where T : class
        {
            return Message as T;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        T DeserializeMessage<T>(ReadOnlySpan<byte> buffer)
        {
            return JsonSerializer.Deserialize<T>(buffer, SerializationSettings.SignalingProtocolOptions)!;
        }

        internal void DeserializeMessage(ReadOnlySpan<byte> buffer)
        {
            switch (Function)
            {
                // Start with response functions 
                case SignalingFunction.RequestOrResponse | SignalingFunction.GetChannelType:
                // The RequestOrResponse and WithResponse flags both mark a response, so both
                // combinations map to the same response class.
                case SignalingFunction.WithResponse | SignalingFunction.GetChannelType:
                    Message = DeserializeMessage<GetChannelTypeResponse>(buffer);
                    break;
                
                // A function without response flags is read as a request.
                case SignalingFunction.UseChannelId:
                    Message = DeserializeMessage<UseChannelIdRequest>(buffer);
                    break;
                case SignalingFunction.RequestOrResponse | SignalingFunction.UseChannelId:
                case SignalingFunction.WithResponse | SignalingFunction.UseChannelId:
                    Message = DeserializeMessage<UseChannelIdResponse>(buffer);
                    break;
                case SignalingFunction.CreateConnection:
                    Message = DeserializeMessage<CreateConnectionRequest>(buffer);
                    break;
                case SignalingFunction.SetClientConfiguration:
                    Message = DeserializeMessage<SetClientConfigurationRequest>(buffer);
                    break;
                // Any other combination throws, including a bare GetChannelType, which has no
                // request case here.
                default:
                    throw new ArgumentException($"Invalid function {Function}");
            }
        }
    }
}
