/*
 * Serializable variable entry with a name, a uid, a length, an offset and a byte type code, each
 * stored as an attribute in the shared HMI namespace. Connection keeps a list of these and writes
 * them inside its variables list.
 */
namespace RALROVO.SharkPLC.IDE.HmiData
{
using System;
using RALROVO.Core.Persistence.Serialization;

	[SerializationGuid("3FCDC20E-51F3-4523-9BE0-BCF4E8AF6663")]
	public class Variable : IRalrovoSerializable
	{
		#region Public fields
		public const string XML_NAMESPACE = "http://dev.jalmedor.eu/shark-hmi";
		public const string XML_ELEMENT_variable = "sscpVariable";
		public const string XML_ATTRIBUTE_name = "name";
		public const string XML_ATTRIBUTE_uId = "uId";
		public const string XML_ATTRIBUTE_length = "length";
		public const string XML_ATTRIBUTE_offset = "offset";
		public const string XML_ATTRIBUTE_type = "type";
		#endregion
        
        #region Public properties
		public string Name { get; set; }
		public uint UId { get; set; }
		public int Length { get; set; }
		public int Offset { get; set; }
		/// <summary>
		/// Raw byte code, stored and read back unchanged.
		/// </summary>
		public byte Type { get; set; }
		/// <summary>The time zone source of a system date-time variable (the web export's config carries it; not saved here).</summary>
		public string TimeZoneSource { get; set; }
		#endregion


		#region Constructors

		/// <summary>
		/// Explicit parameterless constructor that leaves every property at its default: null
		/// strings and zero numbers.
		/// </summary>
		public Variable()
		{
		}

		#endregion

		#region IRalrovoSerializable implementation

		public string DefaultName => XML_ELEMENT_variable;

		/// <summary>
		/// Absent attributes fall back to an empty name and to zero for uid, length, offset and
		/// type, so an element missing any of them still loads.
		/// </summary>
		public void ReadFrom(IReader reader)
		{
			Name = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_name, defaultValue:string.Empty );
			UId = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_uId, defaultValue:default(uint) );
			Length = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_length, defaultValue:default(int) );
			Offset = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_offset, defaultValue:default(int) );
			Type = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_type, defaultValue:default(byte) );
		}

		/// <summary>
		/// Writes the five attributes that ReadFrom looks up, so a new persisted property needs a
		/// line in both methods.
		/// </summary>
		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_name, Name);
			writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_uId, UId);
			writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_length, Length);
			writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_offset, Offset);
			writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_type, Type);
		}

		public System.Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

		#endregion
	}

}
