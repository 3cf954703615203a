/*
 * Describes one plotted series: an integer Id, a name, a ProjectId, DpId and property name that
 * select the data, a chart type, a duration and optional type-specific settings. ReadFrom and
 * WriteTo mirror each other attribute for attribute. The settings travel as an abstract object, so
 * any SerieSettings subclass is written and read back under the settings element.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.History.Chart.Settings;
using RALROVO.Core.Utility;

namespace RALROVO.SCADA.Shared.History.Chart
{
	[SerializationGuid("8993BD2C-4DEC-4370-B2E9-48AE0445AD21")]
	public class Serie : IRalrovoSerializable
	{
		private int m_Id;
		private string m_Name;
		private Guid m_ProjectId;
		private Guid m_DpId;
		private string m_PropertyName;
		private ChartType m_Type;
		private TimeSpan m_Duration;
		private SerieSettings m_Settings;

		public int Id
		{
			get { return m_Id; }
		}

		public string Name
		{
			get { return m_Name; }
		}

		public Guid ProjectId
		{
			get { return m_ProjectId; }
		}

		public Guid DpId
		{
			get { return m_DpId; }
		}

		public string PropertyName
		{
			get { return m_PropertyName; }
		}

		public ChartType Type
		{
			get { return m_Type; }
		}

		public TimeSpan Duration
		{
			get { return this.m_Duration; }
		}

		public SerieSettings Settings
		{
			get { return this.m_Settings; }
		}

		#region Serialization

		public string DefaultName => "serie";

		public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

		public void ReadFrom(IReader reader)
		{
			m_Id = reader.ReadValueAsAttribute<int>(ChartFile.XmlNamespace, "id");
			m_Name = StringHelper.InternSafe(reader.ReadValueAsAttribute<string>(ChartFile.XmlNamespace, "name"));
			m_ProjectId = reader.ReadValueAsAttribute<Guid>(ChartFile.XmlNamespace, "projectId");
			m_DpId = reader.ReadValueAsAttribute<Guid>(ChartFile.XmlNamespace, "dpId");
			m_PropertyName = StringHelper.InternSafe(reader.ReadValueAsAttribute<string>(ChartFile.XmlNamespace, "propertyName"));
			// Missing chartType or duration attributes fall back to Line and seven days.
			m_Type = reader.ReadValueAsAttribute<ChartType>(ChartFile.XmlNamespace, "chartType", ChartType.Line);
			m_Duration = reader.ReadValueAsAttribute<TimeSpan>(ChartFile.XmlNamespace, "duration", TimeSpan.FromDays(7));
			// The settings element may hold any serializable type, but only a SerieSettings
			// instance is kept. Anything else, including null, leaves m_Settings as it was, which
			// is null on a newly created Serie.
			IRalrovoSerializable settings = reader.ReadAbstractObject(ChartFile.XmlNamespace, "settings");
			SerieSettings serieSettings = settings as SerieSettings;
			if (serieSettings != null)
				this.m_Settings = serieSettings;
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute<int>(ChartFile.XmlNamespace, "id", m_Id);
			writer.WriteValueAsAttribute<string>(ChartFile.XmlNamespace, "name", m_Name);
			writer.WriteValueAsAttribute<Guid>(ChartFile.XmlNamespace, "projectId", m_ProjectId);
			writer.WriteValueAsAttribute<Guid>(ChartFile.XmlNamespace, "dpId", m_DpId);
			writer.WriteValueAsAttribute<string>(ChartFile.XmlNamespace, "propertyName", m_PropertyName);
			writer.WriteValueAsAttribute(ChartFile.XmlNamespace, "chartType", m_Type);
			writer.WriteValueAsAttribute(ChartFile.XmlNamespace, "duration", m_Duration);
			// This pairs with ReadAbstractObject in ReadFrom, so a concrete subclass such as
			// TimeGraphSettings is written under the settings element.
			writer.WriteAbstractObject<SerieSettings>(ChartFile.XmlNamespace, "settings", m_Settings);
		}

		#endregion
	}
}
