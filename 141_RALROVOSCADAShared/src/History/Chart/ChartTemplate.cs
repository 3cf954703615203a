/*
 * Holds one chart template: an identifier, a name, display options, a series collection and a data
 * version. These are moved to and from the chart file's XML namespace through the persistence
 * reader and writer. The identity, options and series fields are filled only by ReadFrom, while
 * DataVersion can also be set directly. WriteTo emits the same attributes and child objects that
 * ReadFrom expects, so the two methods must be changed together.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.RemoteAccess;
using RALROVO.Core.Utility;

namespace RALROVO.SCADA.Shared.History.Chart
{
	[SerializationGuid("A8A1A658-E48F-47BF-8058-BACC79A9F869")]
	public class ChartTemplate :IRalrovoSerializable, IDataVersion
	{
		private Guid m_Id;
		private string m_Name;
		private ChartTemplateOptions m_Options;
		private Series m_Series;
		private string m_DataVersion;

		public Guid Id
		{
			get { return m_Id; }
		}

		public String Name
		{
			get { return m_Name; }
		}

		public string DefaultName
		{
			get { return "chartTemplate";	}
		}

		public ChartTemplateOptions Options
		{
			get { return m_Options; }
		}

		public Series Series
		{
			get { return m_Series; }
		}

		public string DataVersion
		{
			get { return m_DataVersion; }
			set { m_DataVersion = value; }
		}

		#region IRalrovoSerializable Members

		public void ReadFrom(IReader reader)
		{
			m_Id = reader.ReadValueAsAttribute<Guid>(ChartFile.XmlNamespace, "id");
			m_Name = StringHelper.InternSafe(reader.ReadValueAsAttribute<string>(ChartFile.XmlNamespace, "name"));
			m_Options = reader.ReadObject<ChartTemplateOptions>(ChartFile.XmlNamespace, "options");
			m_Series = reader.ReadObject<Series>(ChartFile.XmlNamespace, "series");
			// A file without a dataVersion attribute yields an empty string rather than null.
			m_DataVersion = reader.ReadValueAsAttribute<string>(ChartFile.XmlNamespace, "dataVersion", string.Empty);
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute<Guid>(ChartFile.XmlNamespace, "id", m_Id);
			writer.WriteValueAsAttribute<string>(ChartFile.XmlNamespace, "name", m_Name);
			writer.WriteObject(ChartFile.XmlNamespace, "options", m_Options);
			writer.WriteObject(ChartFile.XmlNamespace, "series", m_Series);
			writer.WriteValueAsAttribute<string>(ChartFile.XmlNamespace, "dataVersion", m_DataVersion);
		}

		public Guid TypeId
		{
			// Resolved from the SerializationGuid attribute of the runtime type, so a derived type
			// would report its own identifier.
			get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
		}

		#endregion
	}
}
