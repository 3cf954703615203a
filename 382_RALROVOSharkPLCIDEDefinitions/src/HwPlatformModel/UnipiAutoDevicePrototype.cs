/*
 * Unipi auto device prototype that accepts only channels using the TCP link protocol and gives
 * each new device default TCP and Modbus settings. Defaults are set through property definitions
 * looked up by name in the global definition manager. They are applied in a fixed order after base
 * initialization: IP address, then port, then Modbus device address. Any missing parameter object
 * or undefined property ends the chain, so every later default is skipped too.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System.Linq;


namespace RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel
{

	/// <summary>
	/// Unipi Auto device prototype
	/// </summary>
	public class UnipiAutoDevicePrototype : ControllerAutoDevicePrototype
	{
		/// <summary>
		/// Names of the property definitions used by GetProperty; a name with no definition of the
		/// expected value type makes InitNewDevice stop at that step.
		/// </summary>
		private const string DeviceIpAddressPropertyName = "Device.TcpLink.DeviceIpAddress";
		private const string DevicePortPropertyName = "Device.TcpLink.DevicePort";
		private const string ModbusDeviceAddressPropertyName = "Device.Modbus.DeviceAddress";


		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="resultPrototypeId">Result prototype ID</param>
		/// <param name="preferedLinkProtocol">Prefered link protocol</param>
		/// <param name="existingPrototypes">List of allready existing prototypes</param>
		/// <param name="targetPlatforms">Platforms</param>
		public UnipiAutoDevicePrototype(string resultPrototypeId, string preferedLinkProtocol, string[] existingPrototypes, IControllerPlatform[] targetPlatforms)
			: base(resultPrototypeId, preferedLinkProtocol, existingPrototypes, targetPlatforms)
		{
		}


		/// <summary>
		/// Get property
		/// </summary>
		private static PropertyDefinitionBase<T> GetProperty<T>(string propertyName)
		{
			// Matches by exact, case-sensitive name among definitions of value type T only, so a
			// definition with this name but another value type gives null, as does no match at
			// all.
			return (from pr in DefinitionManager.Current.Properties.OfType<PropertyDefinitionBase<T>>()
					where pr.Name.Equals(propertyName)
					select pr).FirstOrDefault();
		}

		/// <summary>
		/// Filter channels
		/// </summary>
		/// <param name="ch">Channel</param>
		/// <returns>Returns true if the channel is compatible</returns>
		protected override bool FilterChannel(RALROVO.ApplicationModel.Infrastructure.Document.Item ch)
		{
			var LinkProtocol = ChannelProperties.LinkProtocol.Get(ch);
			// Channels with no link protocol set are rejected as well as channels with a non-TCP
			// one.
			if (LinkProtocol == null || LinkProtocol != TcpLinkProtocol.Key)
				return false;

			return true;
		}

		/// <summary>
		/// Initialize channel
		/// </summary>
		/// <param name="channel">Channel</param>
		protected override void InitNewChannel(RALROVO.ApplicationModel.Infrastructure.Document.Item controller, Protocol protocol, RALROVO.ApplicationModel.Infrastructure.Document.Item channel)
		{
			// Base initialization must run first so the channel already carries its link protocol
			// before it is read.
			base.InitNewChannel(controller, protocol, channel);

			var linkProt = (Protocol)ChannelProperties.LinkProtocol.Get(channel);
		}

		/// <summary>
		/// Initialize device
		/// </summary>
		/// <param name="newDevice">Device</param>
		protected override void InitNewDevice(RALROVO.ApplicationModel.Infrastructure.Document.Item newDevice)
		{
			base.InitNewDevice(newDevice);
			// Link parameters hold the TCP endpoint settings; the Modbus address is kept
			// separately in the device parameters read further down.
			DeviceParameters TcpDeviceParams = DeviceProperties.DeviceLinkParameters.Get(newDevice);

			if (TcpDeviceParams == null)
				return;

			//set IP address
			PropertyDefinitionBase<string> ipAddProperty = GetProperty<string>(DeviceIpAddressPropertyName);
			// Returning here leaves the port and Modbus address unset as well.
			if (ipAddProperty == null || !ipAddProperty.IsDefinedFor(TcpDeviceParams))
				return;

			ipAddProperty.Set(TcpDeviceParams, "127.0.0.1");

			//set TCP port
			PropertyDefinitionBase<uint> portNumberProperty = GetProperty<uint>(DevicePortPropertyName);
			if (portNumberProperty == null || !portNumberProperty.IsDefinedFor(TcpDeviceParams))
				return;

			// 502 is the well-known Modbus TCP port.
			portNumberProperty.Set(TcpDeviceParams, 502);

			//set device address
			DeviceParameters deviceParams = DeviceProperties.DeviceParameters.Get(newDevice);
			// Reached only when both TCP defaults were applied.
			if (deviceParams == null)
				return;

			PropertyDefinitionBase<byte> deviceAddresProperty = GetProperty<byte>(ModbusDeviceAddressPropertyName);
			if (deviceAddresProperty == null || !deviceAddresProperty.IsDefinedFor(deviceParams))
				return;

			deviceAddresProperty.Set(deviceParams, (byte)0);
		}
	}

}
