using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Diehl
{
	/// <summary>
	/// Timing of the Diehl driver in milliseconds (written from the driver's XML and its reply
	/// wait): how long a reply may take and the pause between requests.
	/// </summary>
	public class DiehlDriverParameters : IDriverParameters
	{
		public void LoadFromXML(System.Xml.XmlReader reader) => LegacyXmlSerialization.LoadParameters(new DiehlDriver(), this, reader);
		public void SaveToXML(System.Xml.XmlWriter writer) => LegacyXmlSerialization.SaveParameters(new DiehlDriver(), this, writer);
		public string DefaultName => "diehlDriverParameters";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => LegacyXmlSerialization.WriteTo(writer, SaveToXML);

		public int ReceiveTimeout { get; set; } = 2000;
		public int PauseBetweenRequests { get; set; } = 100;
	}
}
