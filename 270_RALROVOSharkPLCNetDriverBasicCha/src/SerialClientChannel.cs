/*
 * A serial client channel that copies each port setting out of SerialPortParameters into its own
 * public, writable fields when constructed.
 */
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.NetDriver.Shared;
using System;

namespace RALROVO.SharkPLC.NetDriver.BasicChannels {
	public class SerialClientChannel : NetReadWriteStreamChannel {

		public UInt16 CommPortNumber;
		public UInt32 BaudRate;
		public UInt32 DataBits;
		public Parity Parity;
		public StopBits StopBits;
		public SerialPortMode Mode;
		public SerialPortFlowControl FlowControl;

		/// <summary>
		/// channelId and parentChannelId go straight to the base class.
		/// </summary>
		public SerialClientChannel(uint channelId, uint parentChannelId, SerialPortParameters portParameters) : base(channelId, parentChannelId) {
			CommPortNumber = portParameters.CommPortNumber;
			BaudRate = portParameters.BaudRate;
			DataBits = portParameters.DataBits;
			Parity = portParameters.Parity;
			StopBits = portParameters.StopBits;
			Mode = portParameters.Mode;
			FlowControl = portParameters.FlowControl;
		}
	}
}
