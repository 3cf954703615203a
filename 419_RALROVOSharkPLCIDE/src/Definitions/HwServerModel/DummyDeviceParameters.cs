/*
 * Defines placeholder "no protocol" types for the hardware-server model: a server-communication
 * protocol, a link protocol, and device and data-point parameter classes. Both parameter classes
 * return the server-communication placeholder as their defining protocol. Each protocol exposes a
 * single shared Key and lists one co-protocol Key.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HwServerModel
{
	class DummyProtocolHwServerModel : Protocol
	{
		#region properties

		public override System.Collections.Generic.IEnumerable<Protocol> SupportedCoProtocols => m_SupportedCoProtocols;

		public override string Kind => "servercommunication";

		public override string Name => "no protocol";

		private Protocol[] m_SupportedCoProtocols = new Protocol[] {
			DummyLinkProtocol.Key
		};

		#endregion Properties

		#region Fields

		public static readonly Protocol Key = new DummyProtocolHwServerModel();

		#endregion Fields
	}

	class DummyLinkProtocolHwServerModel : Protocol
	{
		#region Properties

		/// <summary>
		/// Both placeholders share the Name "no protocol", so only Kind tells them apart.
		/// </summary>
		public override string Kind => "link";

		public override System.Collections.Generic.IEnumerable<Protocol> SupportedCoProtocols => m_SupportedCoProtocols;

		public override string Name => "no protocol";

		/// <summary>
		/// Built when the Key instance is constructed. Reading DummyProtocolHwServerModel.Key here
		/// runs that class's static initializer first if it has not run yet.
		/// </summary>
		private Protocol[] m_SupportedCoProtocols = new Protocol[] {
			DummyProtocolHwServerModel.Key
		};

		#endregion Properties

		#region Fields

		public static readonly Protocol Key = new DummyLinkProtocolHwServerModel();

		#endregion Fields
	}

	class DummyDeviceParametersHwServerModel : DeviceParameters
	{
		#region Properties

		public override Protocol DefiningProtocol => DummyProtocolHwServerModel.Key;

		#endregion Properties
	}

	class DummyDataPointParametersHwServerModel : DataPointParameters
	{
		#region Properties

		public override Protocol DefiningProtocol => DummyProtocolHwServerModel.Key;

		#endregion Properties
	}


}
