namespace RALROVO.JalmeDor.SCADA.Runtime.Channels.AlvoTixChannel
{
	using System;
	using System.Threading.Tasks;
	using RALROVO.Core.Persistence.Serialization;

	/// <summary>
	/// The members of IDataUpdateChannel and IRalrovoSerializable the native channel lacks: its
	/// parameters as attributes (as the TCP channel writes its own) and no asynchronous open.
	/// </summary>
	public partial class AlvoTixNativeChannel
	{
		public static readonly string AlvoTixXmlNamespace = "http://dev.jalmedor.eu/plc-drivers/splc";

		public string DefaultName
		{
			get { return "alvoTixNativeChannel"; }
		}

		public Guid TypeId
		{
			get { return ChannelGUID; }
		}

		public void ReadFrom(IReader reader)
		{
			m_open_channel_parameters = new AlvoTixNativeChannelParameters(
				reader.ReadValueAsAttribute<string>(AlvoTixXmlNamespace, "host", "localhost"),
				reader.ReadValueAsAttribute<int>(AlvoTixXmlNamespace, "port", 12345),
				reader.ReadValueAsAttribute<string>(AlvoTixXmlNamespace, "name", ""),
				reader.ReadValueAsAttribute<string>(AlvoTixXmlNamespace, "password", ""),
				reader.ReadValueAsAttribute<bool>(AlvoTixXmlNamespace, "simplifiedLogin", false));
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute(AlvoTixXmlNamespace, "host", m_open_channel_parameters.IPHost);
			writer.WriteValueAsAttribute(AlvoTixXmlNamespace, "port", m_open_channel_parameters.Port);
			writer.WriteValueAsAttribute(AlvoTixXmlNamespace, "name", m_open_channel_parameters.Name);
			writer.WriteValueAsAttribute(AlvoTixXmlNamespace, "password", m_open_channel_parameters.Password);
			writer.WriteValueAsAttribute(AlvoTixXmlNamespace, "simplifiedLogin", m_open_channel_parameters.SimplifiedLogin);
		}

		/// <summary>There is no asynchronous open: this only yields, Open opens the connection.</summary>
		public async Task OpenAsync()
		{
			await Task.Yield();
		}

		public void CancelAllAsyncOperations()
		{
		}
	}
}
