namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.AlvoTix
{
	/// <summary>
	/// Driver-wide settings: the batch size for each read and the pause between assigning values.
	/// </summary>
	public class AlvoTixDriverParameters : RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters
	{
		public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new AlvoTixNativeDriver(), this, reader);
		public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new AlvoTixNativeDriver(), this, writer);
		public string DefaultName => "alvoTixDriverParameters";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		int m_variable_count;
		int m_pause;

		public int VariableCount
		{
			set
			{
				// Zero means every variable is read in one batch. RegisterData divides by any
				// other value, so it must be zero or positive.
				m_variable_count = value;
			}

			get
			{
				return m_variable_count;
			}
		}

		public int Pause
		{
			set
			{
				// Milliseconds slept before each value is assigned in UpdateItem, so one batch
				// takes roughly Pause times the batch size.
				m_pause = value;
			}

			get
			{
				return m_pause;
			}
		}

		public AlvoTixDriverParameters()
		{
			m_variable_count = 0;
			m_pause = 100;
		}
	}
}
