/*
 * Carries no settings of its own but fulfils IDriverParameters. XML load and save go through
 * LegacyXmlSerialization with a newly created ElinkDriver, and the IReader and IWriter members are
 * routed to those XML methods. TypeId comes from the class's own type GUID.
 */
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Elink
{
	public class ElinkDriverParameters : IDriverParameters
	{
		public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new ElinkDriver(), this, reader);
		public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new ElinkDriver(), this, writer);
		public string DefaultName => "elinkDriverParameters";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		public ElinkDriverParameters()
		{

		}

		/// <summary>
		/// Copies nothing, since the class has no fields.
		/// </summary>
		public ElinkDriverParameters(ElinkDriverParameters landisParams)
		{

		}

	}
}
