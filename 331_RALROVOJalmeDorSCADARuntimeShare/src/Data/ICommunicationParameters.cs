using System;
using System.Xml;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.Data
{
	#region enums declarations
	/// <summary>
	/// A value travels either as a single built-in type or as an array.
	/// </summary>
	public enum CommunicationDataTypeType {BuiltIn, Array, Analog = BuiltIn /* the name 086 uses */};

	/// <summary>
	/// Flags, so a block can allow reading and writing together, with the value 3.
	/// </summary>
	[Flags]
	public enum CommunicationBlockStatus
	{
		None = 0,
		ReadBlock = 1,
		WriteBlock = 2,
		// The names the client updater (026) and the AlvoTix engine use.
		Read = ReadBlock, Write = WriteBlock,
		// Names the drivers use when they skip items whose reading is blocked.
		SkipReading = ReadBlock, Item = ReadBlock, WriteOnly = ReadBlock,
		// Names the device tools (191, 203) use: a variable read and written, or one given no block.
		ReadWrite = None, Undefined = None,
		// Names 043 Delta and 071 KACO use for items whose reading is blocked.
		CB_WRITABLE = ReadBlock,
		ReadOnly = ReadBlock,
		// 038 CommLynx skips items of this block when it fills values from a reply, as it skips WriteBlock.
		UpdateOnly = WriteBlock
	}
	#endregion


	#region interfaces declarations

	public interface ICommunicationParameters : IRalrovoSerializable
	{
		/// <summary>
		/// Returns communication driver Guid
		/// </summary>
		Guid DriverGuid{get;}
		/// <summary>
		/// Gets the read and write addresses represented by strings
		/// </summary>
		/// <param name="read_address">Read address string. If it is not present in the parameters, null is returned</param>
		/// <param name="write_address">Write address string. If it is not present in the parameters, null is returned</param>
		[Obsolete]
		void GetAddressStrings(out string read_address, out string write_address);
		
		/// <summary>
		/// Gets the read address represented by string
		/// </summary>
		/// <param name="read_address">Read address string. If it is not present in the parameters, null is returned</param>
		string ReadAddressString {get;}
		
		/// <summary>
		/// Gets the write addresses represented by strings
		/// </summary>
		/// <param name="read_address">Write address string. If it is not present in the parameters, null is returned</param>
		string WriteAddressString {get;}


		/// <summary>
		/// Saves the parameters of the communication driver to XML writer
		/// </summary>
		/// <param name="writer">XML writer to write parameters to</param>
		void SaveCommunicationParametersToXML(XmlWriter text_writer);
		
		/// <summary>
		/// Loads the parameters of the communication driver from an XML reader
		/// </summary>
		/// <param name="comm_params_reader">Reader to read parameters from</param>
		void LoadCommunicationParametersFromXML(XmlReader comm_params_reader);

		/// <summary>
		/// Returns a clone copy of these Communication Parameters (Correct Copy of Managed Reference)
		/// </summary>
		ICommunicationParameters CloneCommunicationParameters();

		/// <summary>
		/// Our Custom Drivers need to implement this, and return at least the 
		/// the correct OnWireType from the communication channel before Calling
		/// GetPropertiesForType()
		/// </summary>
		CommunicationDataTypeDescription GetTypeDescription();
	}
	#endregion
}
