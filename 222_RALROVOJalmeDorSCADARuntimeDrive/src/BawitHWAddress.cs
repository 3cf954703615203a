/*
 * Stores the two integers that locate one value on the Bawit portal, ObjectId and DataPointId, and
 * implements ICommunicationParameters around them. Both address strings are
 * "ObjectId.DataPointId". Persistence goes through LegacyXmlSerialization, which calls back into
 * the XML save and load methods below. Cloning copies both ids into a new instance.
 */
using System;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Bawit
{
	/// <summary>
	/// A data point of the energy portal (written from the driver's calls): the portal object and
	/// its data point whose last value the driver asks for.
	/// </summary>
	public class BawitHWAddress : ICommunicationParameters
	{
		public string DefaultName => "bawitHWAddress";
		/// <summary>
		/// ReadFrom and WriteTo pass the XML methods below to the legacy serializer as callbacks,
		/// so those methods decide the stored layout.
		/// </summary>
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
		/// <summary>
		/// The id comes from the runtime type, so a subclass would report its own id and not this
		/// class's.
		/// </summary>
		public Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);

		public int ObjectId { get; set; }
		public int DataPointId { get; set; }

		public Guid DriverGuid => BawitDriver.DriverGUID;
		/// <summary>
		/// For example, ObjectId 12 and DataPointId 5 give "12.5". Reading and writing use the same
		/// string.
		/// </summary>
		public string ReadAddressString => string.Format("{0}.{1}", ObjectId, DataPointId);
		public string WriteAddressString => ReadAddressString;

		public void GetAddressStrings(out string read_address, out string write_address)
		{
			read_address = write_address = ReadAddressString;
		}

		public void SaveCommunicationParametersToXML(XmlWriter text_writer)
		{
			// These element names must stay the same as the ones
			// LoadCommunicationParametersFromXML compares against. XmlConvert writes the numbers
			// in invariant culture.
			text_writer.WriteElementString("ObjectId", XmlConvert.ToString(ObjectId));
			text_writer.WriteElementString("DataPointId", XmlConvert.ToString(DataPointId));
		}

		public void LoadCommunicationParametersFromXML(XmlReader comm_params_reader)
		{
			// The loop ends either when ReadAndMoveToContent returns false or at the closing
			// CommParams element checked below.
			while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
			{
				// Empty elements such as an empty ObjectId are skipped, so that id keeps its
				// current value, which is 0 on a new instance.
				if (comm_params_reader.NodeType == XmlNodeType.Element && !comm_params_reader.IsEmptyElement)
				{
					// Elements with any other name are ignored. XmlConvert.ToInt32 throws
					// FormatException when the text is not an integer, so bad XML stops the load.
					if (comm_params_reader.LocalName == "ObjectId")
						ObjectId = XmlConvert.ToInt32(comm_params_reader.ReadString());
					else if (comm_params_reader.LocalName == "DataPointId")
						DataPointId = XmlConvert.ToInt32(comm_params_reader.ReadString());
				}
				// The end-element check runs after the element check, so the wrapper's end tag is
				// noticed on the same pass in which the reader lands on it.
				if (comm_params_reader.LocalName == "CommParams" && comm_params_reader.NodeType == XmlNodeType.EndElement)
					break;
			}
		}

		/// <summary>
		/// Both ids are ints, so this copy shares no state with the original.
		/// </summary>
		public ICommunicationParameters CloneCommunicationParameters() => new BawitHWAddress { ObjectId = ObjectId, DataPointId = DataPointId };

		/// <summary>
		/// Returns a description built with its parameterless constructor; this driver adds nothing
		/// to it.
		/// </summary>
		public CommunicationDataTypeDescription GetTypeDescription() => new CommunicationDataTypeDescription();
	}
}
