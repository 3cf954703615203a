/*
 * Exception for client data update channel errors, with the usual constructors of an
 * ApplicationException subclass.
 */
using System;
using System.Runtime.Serialization;

namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels {
	[Serializable]
	public class ClientDataUpdateChannelException : ApplicationException {
        public ClientDataUpdateChannelException() {
			}

		public ClientDataUpdateChannelException(string p_message) :
            base(p_message) {
			}

        public ClientDataUpdateChannelException(string p_message, Exception p_exception) :
            base(p_message, p_exception) {
			}

        /// <summary>
        /// Rebuilds the exception from serialized data, as needed for a Serializable type.
        /// </summary>
        public ClientDataUpdateChannelException(SerializationInfo p_ser_info,
			StreamingContext p_stream_context) : base(p_ser_info, p_stream_context) {
			}
		}
	 
}
