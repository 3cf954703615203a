/*
 * Defines the network settings of a service item as typed properties over static
 * PropertyDefinitionBase definitions. Each wrapper property calls Get or Set on its definition,
 * passing this instance, so the values are held through the definition rather than in fields of
 * the class. The key and default given to each DefineSimple call decide what a new item starts
 * with.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	public class NetworkServiceParameters : ItemParameters
	{
		#region Properties

		public bool UseDhcp
		{
			get { return UseDhcpProperty.Get(this); }
			set { UseDhcpProperty.Set(this, value); }
		}

		public string IpAddress
		{
			get { return IpAddressProperty.Get(this); }
			set { IpAddressProperty.Set(this, value); }
		}

		public string NetMask
		{
			get { return NetmaskProperty.Get(this); }
			set { NetmaskProperty.Set(this, value); }
		}

		public string Gateway
		{
			get { return GatewayProperty.Get(this); }
			set { GatewayProperty.Set(this, value); }
		}

		public string Dns
		{
			get { return DnsProperty.Get(this); }
			set { DnsProperty.Set(this, value); }
		}

		/// <summary>
		/// The typeId is handed unchanged to ItemParameters; ServiceParameters passes string.Empty
		/// here.
		/// </summary>
		public NetworkServiceParameters(string typeId) : base(typeId)
		{
		}

		/// <summary>
		/// DHCP starts off, so a new item starts with static addressing using the defaults below.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(NetworkServiceParameters))]
		public readonly static PropertyDefinitionBase<bool> UseDhcpProperty =
			PropertyDefinitions.DefineSimple<bool>("NetworkService.usedhcp", false);

		[ItemDefinition]
		[Definition(typeof(NetworkServiceParameters))]
		public readonly static PropertyDefinitionBase<string> IpAddressProperty =
			PropertyDefinitions.DefineSimple<string>("NetworkService.address", "192.168.1.10");

		[ItemDefinition]
		[Definition(typeof(NetworkServiceParameters))]
		public readonly static PropertyDefinitionBase<string> NetmaskProperty =
			PropertyDefinitions.DefineSimple<string>("NetworkService.netmask", "255.255.255.0");

		[ItemDefinition]
		[Definition(typeof(NetworkServiceParameters))]
		public readonly static PropertyDefinitionBase<string> GatewayProperty =
			PropertyDefinitions.DefineSimple<string>("NetworkService.gateway", "192.168.1.1");

		/// <summary>
		/// DNS shares the gateway's default address. DefaultGatewayConfigurationProperty below has
		/// no typed wrapper, so callers use its Get and Set directly.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(NetworkServiceParameters))]
		public readonly static PropertyDefinitionBase<string> DnsProperty =
			PropertyDefinitions.DefineSimple<string>("NetworkService.dns", "192.168.1.1");

		/// <summary>
		/// (written from the network tree's gateway setting): how the default gateway is given: the
		/// static gateway above (the default), the routing table, or none.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(NetworkServiceParameters))]
		public readonly static PropertyDefinitionBase<RALROVO.SharkPLC.IDE.Views.SolutionTree.NspIpMode> DefaultGatewayConfigurationProperty =
			PropertyDefinitions.DefineSimple<RALROVO.SharkPLC.IDE.Views.SolutionTree.NspIpMode>("NetworkService.defaultgatewayconfiguration", RALROVO.SharkPLC.IDE.Views.SolutionTree.NspIpMode.Static);

		#endregion  // Properties        
	}
}
