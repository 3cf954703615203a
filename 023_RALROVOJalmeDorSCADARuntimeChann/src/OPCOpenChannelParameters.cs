using System.Xml.Serialization;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;

namespace RALROVO.JalmeDor.SCADA.Runtime.Channels.OPCUpdateChannel
{
	/// <summary>
	///  Структура предназначеная для хранения и сериализации параметров открытия OPC канала
	/// </summary>
	[XmlType("opcChannelOpenParameters", Namespace=OPCOpenChannelParameters.OpcXmlSerializationNamespace)]
	public class OPCOpenChannelParameters : IUpdateChannelOpenParameters
	{
		/// <summary>
		/// Пространство имен для сериализации
		/// </summary>
		public const string OpcXmlSerializationNamespace = "http://dev.example/drivers/opc";
		/// <summary>
		/// Служебная переменная содержащая имя OPC сервера
		/// </summary>
		private string m_opc_server;

		/// <summary>
		/// Имя OPC сервера
		/// </summary>
		public string OPCServer { get{ return m_opc_server; } set { m_opc_server = value; } }

		/// <summary>
		/// Конструктор по умолчанию
		/// </summary>
		public OPCOpenChannelParameters() {}
	  
		/// <summary>
		/// Создает структуру OPCOpenChannelParameters  и присваивает ей начальное значение
		/// </summary>
		/// <param name="opc_server">
		/// Имя OPC сервера
		/// </param>
		public OPCOpenChannelParameters(string opc_server)
		{
			// Stored without a check, so null or an empty name is kept as given. The channel
			// constructor uses "" here, and Open then passes that string to the server connect
			// call unchanged.
			m_opc_server = opc_server;
		}
	}
}
