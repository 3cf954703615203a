using System;
using System.Collections;
using System.Xml;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels
{
	public delegate void ErrorDelegate(IDataUpdateChannel channel, Exception exception);

	public delegate void ConnectDelegate(IDataUpdateChannel channel);
	public delegate void DisconnectDelegate(IDataUpdateChannel channel);

	/// <summary>
	/// Type of information for data transmission. When the transmission occurs, the description of the transmitted data should contain this information
	/// </summary>
	public enum TransmittedDataDirection
	{
		Read,
		Write,
		JustComment,
		// The names the serial and TCP channels (367) use for the same directions.
		ReceivedData = Read, Input = Read,
		SentData = Write, Output = Write,
		Signal = JustComment, // the client updater's (026) name
		// Names the channels use for the same directions.
		In = Read, Out = Write,
		// The IDE port monitor's (205) names; None is a line with no direction (a comment).
		Rx = Read,
		Tx = Write,
		None = JustComment,
		Reading = Read, Writing = Write // the OPC DA driver (091)
	}
	
	/// <summary>
	/// Structure for description of the transmitted data.
	/// </summary>
	public struct TransmittedDataDescription
	{
		public TransmittedDataDirection Direction;
		public byte[] RawData;
		public int RawDataOffset;
		public int RawDataLength;
		public string FormattedData;
		public string Comment;

		/// <summary>
		/// Describes raw bytes given by offset and length, with no formatted text.
		/// </summary>
		public TransmittedDataDescription(TransmittedDataDirection direction, byte[] rawData, int rawDataOffset, int rawDataLength, string comment)
		{
			Direction = direction;
			RawData = rawData;
			RawDataOffset = rawDataOffset;
			RawDataLength = rawDataLength;
			FormattedData = null;
			Comment = comment;
		}

		public TransmittedDataDescription(TransmittedDataDirection direction, byte[] rawData, int rawDataOffset, int rawDataLength)
			: this(direction, rawData, rawDataOffset, rawDataLength, null)
		{
		}

		/// <summary>
		/// Describes data already formatted as text, with no raw buffer.
		/// </summary>
		public TransmittedDataDescription(TransmittedDataDirection direction, string formattedData, string comment)
		{
			Direction = direction;
			RawData = null;
			RawDataOffset = 0;
			RawDataLength = 0;
			FormattedData = formattedData;
			Comment = comment;
		}
		/// <summary>
		/// A comment-only entry carries no data in either direction.
		/// </summary>
		public TransmittedDataDescription(string comment)
		{
			Direction = TransmittedDataDirection.JustComment;
			RawData = null;
			RawDataOffset = 0;
			RawDataLength = 0;
			FormattedData = null;
			Comment = comment;
		}
	}

	/// <summary>
	/// Called right after each successfull transmission of data.
	/// </summary>
	public delegate void DataTransmittedDelegate(TransmittedDataDescription dataDescription);

	/// <summary>
	/// Indicates the type of the host (if channel supports more than one).
	/// For example, RS-232C and virtual serial port can be opened for both Runtime and Development modes
	/// </summary>
	public enum HostType
	{
		Runtime, Development,
		// The names the serial and TCP channels (367) use for the same hosts.
		Real = Runtime, Release = Runtime, TestingModeller = Development,
		// The AlvoTix engine's default host and the Windows service host (310).
		None = Runtime, Service = Runtime,
		host_Closed = Runtime, // the AlvoTix native channel's (024) default
		// Names the channels use for the same hosts.
		Acceptor = Runtime, PLC = Runtime, EmulationInDevelopment = Development,
		Controlling = Runtime, // the Caldelio detection (190) drives the real bus
		// the IDE's (205) in-process device: the program runs in the development environment
		Win32Process = Development,
		Server = Runtime, // the BACnet driver (031) maps device names on the runtime
		Controller = Runtime // the Delta detection (189) drives the real bus
	}


	/// <summary>
	/// Defines basic ProSCADA data channel interface.
	/// </summary>
	public interface IDataUpdateChannel : IRalrovoSerializable
	{

		/// <summary>
		/// Get or set the Open parameters to be applied with the next open call
		/// </summary>
		IUpdateChannelOpenParameters OpenParameters { get; set; }
		
		/// <summary>
		/// Get or set the Channel parameters to be applied with the next open/update call
		/// </summary>
		IUpdateChannelSetParameters ChannelParameters { get; set; }

		/// <summary>
		/// Hastable of dependent Guids
		/// </summary>
		System.Collections.Hashtable ChannelDependentGuids { get; }
		
		/// <summary>
		/// Occurs when connection is established.
		/// </summary>
		event ConnectDelegate OnConnect;
		/// <summary>
		/// Occurs when connection is interrupted.
		/// </summary>
		event DisconnectDelegate OnDisconnect;
		/// <summary>
		/// Occurs when the channel detects that there is an error.
		/// </summary>
		event ErrorDelegate OnError;
		/// <summary>
		/// Should be launched after each data transmission iteration. Subscribers of this event show the debugger what data is sent and received, for example
		/// </summary>
		void LaunchDataTransmissionEvent(TransmittedDataDescription dataDescription);
		/// <summary>
		/// Raised through LaunchDataTransmissionEvent; subscribers such as a debugger view get a
		/// description of each transfer.
		/// </summary>
		event DataTransmittedDelegate OnDataTransmitted;

		/// <summary>
		/// Gets or sets the type of the host, if the channel supports more than one host type. For example, RS-232C can run in Runtime and Development modes
		/// </summary>
		HostType Host { get; set; }

		/// <summary>
		/// Open the channel
		/// </summary>
		void Open();
		/// <summary>
		/// Async form of Open, meant to be stopped by CancelAllAsyncOperations.
		/// </summary>
		System.Threading.Tasks.Task OpenAsync();
		
		/// <summary>
		/// Close the channel
		/// </summary>
		void Close();

		
		/// <summary>
		/// Get or set the channel instance unique identifier
		/// </summary>
		Guid InstanceGUID{get;set;}
		
		/// <summary>
		/// Get or set the name of the channel
		/// </summary>
		string Name{get;set;}

		/// <summary>
		/// Gets the description of the channel
		/// </summary>
		string Description{get;}

		/// <summary>
		/// Gets the unique identifier of the data channel driver
		/// </summary>
		Guid ChannelGuid { get; }

		/// <summary>
		/// Returns true if the channel is currently open
		/// </summary>
		bool Opened { get;}

		
		/// <summary>
		/// Clear the input pipe
		/// </summary>
		void ClearInput();
		/// <summary>
		/// Send a control request code to the channel
		/// </summary>
		/// <param name="requestCode">Request code. This parameter is defined by the channel</param>
		/// <param name="value">Additional control parameter</param>
		void IoControl(int requestCode, int value);
		
		/// <summary>
		/// Load channel configuration parameters from a XML reader
		/// </summary>
		/// <param name="channel_params_reader">XML reader to read the channel parameters from</param>
		void LoadFromXML(XmlReader channel_params_reader);
		
		/// <summary>
		/// Save the channel configuration parameters to a XML writer
		/// </summary>
		/// <param name="writer">XML writer to write the comm. parameters to</param>
		void SaveToXML(XmlWriter writer);

		/// <summary>
		/// Whether port monitoring is active, for channels that support it.
		/// </summary>
		bool PortMonitorActive{get;set;}

		/// <summary>
		/// Cancel all asynchronous communication operations (channel-level).
		/// Should cancel pending opens, reads, and writes as soon as practical.
		/// </summary>
		void CancelAllAsyncOperations();
	}
}
