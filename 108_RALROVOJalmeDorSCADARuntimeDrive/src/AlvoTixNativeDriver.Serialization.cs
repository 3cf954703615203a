/*
 * Completes the AlvoTix native driver, its parameters and its hardware address for the runtime
 * interfaces. The parameters persist as variableCount and pause attributes, and the address as
 * guid and name attributes, all in AlvoTixXmlNamespace. The driver hands its persistence to its
 * parameters, and the parameters' own XML goes through a temporary driver, so the driver's XML
 * format stays the only one. Updates run synchronously.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.AlvoTix
{
	using System;
	using System.Threading.Tasks;
	using System.Xml;
	using RALROVO.Core.Persistence.Serialization;
	using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

	/// <summary>
	/// The members of the runtime interfaces the native driver, its parameters and its address
	/// were written without: serialization as attributes (the same values their XML holds), the
	/// parameters' own XML (as the driver writes them) and no asynchronous updates.
	/// </summary>
	public partial class AlvoTixNativeDriver
	{
		public string DefaultName { get { return "alvoTixNativeDriver"; } }

		public Guid TypeId { get { return DriverGUID; } }

		public IDriverParameters CreateDriverParameters()
		{
			return new AlvoTixDriverParameters();
		}

		public void WriteTo(IWriter writer)
		{
			// A driver without parameters writes the defaults of a new parameters object instead
			// of failing.
			if (m_DriverParameters == null)
				m_DriverParameters = new AlvoTixDriverParameters();
			m_DriverParameters.WriteTo(writer);
		}

		public void ReadFrom(IReader reader)
		{
			// Always replaces the parameters, so nothing from earlier values survives a read.
			m_DriverParameters = new AlvoTixDriverParameters();
			m_DriverParameters.ReadFrom(reader);
		}

		public bool SupportsAsync { get { return false; } }

		public Task<bool> WriteItemAsync(UpdaterItem item_to_write)
		{
			return Task.FromResult(WriteItem(item_to_write));
		}

		public Task UpdateItemAsync(UpdaterItem item_to_update)
		{
			UpdateItem(item_to_update);
			return Task.FromResult(true);
		}

		public void CancelAllAsyncOperations()
		{
		}
	}

	public partial class AlvoTixDriverParameters
	{
		public static readonly string AlvoTixXmlNamespace = "http://dev.jalmedor.eu/plc-drivers/splc";

		public string DefaultName { get { return "alvoTixDriverParameters"; } }

		public Guid TypeId { get { return AlvoTixNativeDriver.DriverGUID; } }

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute(AlvoTixXmlNamespace, "variableCount", m_variable_count);
			writer.WriteValueAsAttribute(AlvoTixXmlNamespace, "pause", m_pause);
		}

		public void ReadFrom(IReader reader)
		{
			// A missing attribute gives 0 variables and a pause of 100.
			m_variable_count = reader.ReadValueAsAttribute<int>(AlvoTixXmlNamespace, "variableCount", 0);
			m_pause = reader.ReadValueAsAttribute<int>(AlvoTixXmlNamespace, "pause", 100);
		}

		/// <summary>Reads VariableCount and Pause up to the closing DriverParams element, as the driver does.</summary>
		public void LoadFromXML(XmlReader reader)
		{
			// The temporary driver does the parsing. Its parameters must be
			// AlvoTixDriverParameters for the cast, and only the two values are copied into this
			// object.
			AlvoTixNativeDriver driver = new AlvoTixNativeDriver();
			driver.LoadFromXML(reader);
			AlvoTixDriverParameters loaded = (AlvoTixDriverParameters)driver.DriverParameters;
			m_variable_count = loaded.m_variable_count;
			m_pause = loaded.m_pause;
		}

		public void SaveToXML(XmlWriter writer)
		{
			AlvoTixNativeDriver driver = new AlvoTixNativeDriver();
			// This object becomes the temporary driver's parameters, so the driver writes exactly
			// these values.
			driver.DriverParameters = this;
			driver.SaveToXML(writer);
		}
	}

	public partial class AlvoTixHWAddress
	{
		public string DefaultName { get { return "alvoTixHWAddress"; } }

		public Guid TypeId { get { return AlvoTixNativeDriver.DriverGUID; } }

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute(AlvoTixDriverParameters.AlvoTixXmlNamespace, "guid", XmlConvert.ToString(m_guid));
			writer.WriteValueAsAttribute(AlvoTixDriverParameters.AlvoTixXmlNamespace, "name", m_name);
		}

		public void ReadFrom(IReader reader)
		{
			string guid = reader.ReadValueAsAttribute<string>(AlvoTixDriverParameters.AlvoTixXmlNamespace, "guid", "");
			// A missing or empty guid gives Guid.Empty. Any other text is parsed by
			// XmlConvert.ToGuid, which throws on a malformed guid.
			m_guid = guid.Length > 0 ? XmlConvert.ToGuid(guid) : Guid.Empty;
			m_name = reader.ReadValueAsAttribute<string>(AlvoTixDriverParameters.AlvoTixXmlNamespace, "name", "");
		}
	}
}
