/*
 * Exception for client data-channel failures, with the usual four constructors; the serialization
 * constructor, together with the Serializable mark, lets instances be serialized and restored.
 */
using System;
using System.Runtime.Serialization;

namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels
{

	[Serializable]
	public class ClientDataUpdateChannelException : System.ApplicationException
	{
		public ClientDataUpdateChannelException () {}
		public ClientDataUpdateChannelException (string p_message) : base(p_message) {}
		public ClientDataUpdateChannelException (string p_message, System.Exception p_exception) : base(p_message, p_exception) {}
		public ClientDataUpdateChannelException(SerializationInfo p_ser_info, StreamingContext p_stream_context) : base(p_ser_info, p_stream_context) {}
	}
}
