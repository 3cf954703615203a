/*
 * Supplies property-grid rules for network parameters. One generator turns each network interface
 * of an AdvancedNetworkParameters target into a hidden temporary property. A rules generator shows
 * the address fields as IP-address editors only while DHCP is off. Temporary properties are cached
 * by the interface object's hash code for five minutes, so repeated grid refreshes reuse them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Sockets;
using System.Linq;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.ApplicationModel.Infrastructure.Extensions;
using RALROVO.ApplicationModel.Infrastructure.HelperStructures;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
	static class PropertyGridRulesNetworkServiceParameters
	{
		/// <summary>
		/// Keyed by the NetworkInterfaceParameters hash code; the DateTime is the UTC moment the
		/// entry expires.
		/// </summary>
		private static Dictionary<int, Tuple<DateTime, PropertyDefinitionBase>> m_PropertyCache =
			new Dictionary<int, Tuple<DateTime, PropertyDefinitionBase>>();

		private static PropertyDefinitionBase GetPropertyFor(NetworkInterfaceParameters nip)
		{
			var name = "nip" + nip.GetHashCode();

			// Every call first drops expired entries, so an entry is reused for at most five
			// minutes after creation and is then rebuilt with a new property.
			var cacheObsolete = m_PropertyCache.Where(x => x.Value.Item1 < DateTime.UtcNow).ToArray();

			if (cacheObsolete.Length != 0)
				m_PropertyCache.RemoveRange(cacheObsolete);

			return m_PropertyCache.GetCreate(nip.GetHashCode(), () =>
				{
					// The getter always returns the captured interface regardless of the target,
					// and the setter discards writes, so the property is read-only in effect.
					var prop = new TemporaryPropertyDefinition<NetworkInterfaceParameters, AdvancedNetworkParameters>(
						"NetworkInterfaceParameters.Temporary." + name,
						x => nip,
						(x, v) => { });

					MetadataProperties.HideInPropertyGrid.Set(prop, true);

					return Tuple.Create(DateTime.UtcNow + TimeSpan.FromMinutes(5), (PropertyDefinitionBase)prop);
				}).Item2;
		}

		[ItemDefinition]
		[Definition("controller")]
		private static SimplePropertyGridPart m_NicsPropertyGenerator =
			SimplePropertyGridEntryGenerator.Create(
				(targetsource, target) =>
				{
					// Only a non-empty target whose first item is AdvancedNetworkParameters with
					// Nics defined yields properties; every other case gets an empty array.
					if (target.Length != 0 && target[0] is AdvancedNetworkParameters &&
						AdvancedNetworkParameters.Nics.IsDefinedFor(target[0]))
					{
						var nics = AdvancedNetworkParameters.Nics.Get(target[0]);

						if (nics != null)
							return nics.Select(x => GetPropertyFor(x)).ToArray();
					}

					return new PropertyDefinitionBase[0];
				});

		[ItemDefinition]
		[Definition]
		static SimplePropertyGridPart m_NetworkServiceParametersRules = new NetworkServiceParametersRulesGenerator();

		public class NetworkServiceParametersRulesGenerator : SimplePropertyGridRulesGenerator
		{
			protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
			{
				if (prop.Equals(NetworkServiceParameters.IpAddressProperty) ||
					prop.Equals(NetworkServiceParameters.NetmaskProperty) ||
					prop.Equals(NetworkServiceParameters.GatewayProperty) ||
					prop.Equals(NetworkServiceParameters.DnsProperty))
				{
					// Gateway and DNS may be left blank, while IP address and netmask are built
					// with allowEmpty false.
					bool allowEmpty = prop.Equals(NetworkServiceParameters.GatewayProperty) || prop.Equals(NetworkServiceParameters.DnsProperty);

					return new SimplePropertyGridRules<IPAddressValue>()
					{
						Setter = (x, value) =>
							{
								prop.Set(x, value.ValueProperty);
							},

						Getter = (x) =>
							{
								// The cast through object assumes that the property's value type
								// is string at runtime; any other T would throw
								// InvalidCastException.
								return new IPAddressValue((string)(object)prop.Get(x), allowEmpty);
							},

						VisibilityPredicate = x => !NetworkServiceParameters.UseDhcpProperty.Get(x),

						Sensitivity = (WrappedItem, action) =>
							{
								// Re-evaluates the rule whenever UseDhcp changes, so toggling DHCP
								// shows or hides these fields at once.
								return EventWeakBinding.Create((INotifyPropertyChanged)WrappedItem, x => action(), NetworkServiceParameters.UseDhcpProperty.Name);
							},

						View = new EditablePropertyViewWrapper<IPAddressValue>(new SimplePropertyView<IPAddressValue>(target, prop)),
					};
				}
				else
					return SimplePropertyGridRulesGenerator.EmptyRules<T>();
			}
		}
	}
}
