/*
 * Supplies property-grid rules for "device" and "terminalAssignedDevice" items through a generator
 * kept in a static field. For the TCP link's SSL and certificate-validation flags it builds a
 * visibility rule driven by the hardware capabilities of the item's controller or terminal parent.
 * For the TCP and UDP IP-address properties it trims input on set and uses an editable view.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.View
{
	using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
	using RALROVO.ApplicationModel.View.SimplePropertyGrid;
	using RALROVO.ApplicationModel.Infrastructure.Document;
	using RALROVO.Core.Extensions;
	using RALROVO.SharkPLC.IDE.Definitions.Hw;
	using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

	internal static class PropertyGridRulesDeviceLinkParameters
	{
		/// <summary>
		/// The attributes register this generator for the same two item kinds that the visibility
		/// rule below tells apart.
		/// </summary>
		[ItemDefinition]
		[Definition("device")]
		[Definition("terminalAssignedDevice")]
		private static SimplePropertyGridPart m_DeviceLinkParametersRules = new DeviceLinkParametersPropertyGridRulesGenerator();

		public class DeviceLinkParametersPropertyGridRulesGenerator : SimplePropertyGridRulesGenerator
		{
			protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
			{
				if (prop.Equals(DeviceTcpLinkParameters.UseSslProperty) || prop.Equals(DeviceTcpLinkParameters.ValidateCertificateProperty))
				{
					return new SimplePropertyGridRules<bool>
					{
						VisibilityPredicate = x =>
						{
							// A device reads capabilities from its "controller" parent and a
							// terminal-assigned device from its "terminal" parent. Any other
							// source hides both flags.
							if (targetSource.IsItem("device"))
							{

								var controllerItem = (targetSource as Item).ParentsFirstOrDefault("controller");
								var hwCapabilities = ControllerProperties.HwCapabilities.Get(controllerItem);

								// The flags show only when capabilities exist and the SSL entry
								// equals 1. A missing entry defaults to 0, so it hides them, as
								// does a value of 2.
								return hwCapabilities != null 
									? hwCapabilities.TryGetValue<int>("capabilities.communication.supportsssl", 0) == 1 
									: false;
							}
							else if (targetSource.IsItem("terminalAssignedDevice"))
							{

								var terminalItem = (targetSource as Item).ParentsFirstOrDefault("terminal");
								var hwCapabilities = TerminalProperties.HwCapabilities.Get(terminalItem);

								return hwCapabilities != null
									? hwCapabilities.TryGetValue<int>("capabilities.communication.supportsssl", 0) == 1
									: false;
							}

							return false;
						}
					};
				}

				if (prop.Equals(DeviceTcpLinkParameters.DeviceIpAddressProperty))
				{
					// Surrounding whitespace is trimmed before storing. A null value stays null
					// through the null-conditional call.
					return new SimplePropertyGridRules<string>
					{
						Setter = (x, value) => DeviceTcpLinkParameters.DeviceIpAddressProperty.Set(x, value?.Trim()),
						View = new EditablePropertyViewWrapper<string>(new SimplePropertyView<string>(), null, null)
					};
				}
				// Same trimming rule as the TCP address, applied to the UDP property.
				if (prop.Equals(DeviceUdpLinkParameters.DeviceIpAddressProperty))
				{
					return new SimplePropertyGridRules<string>
					{
						Setter = (x, value) => DeviceUdpLinkParameters.DeviceIpAddressProperty.Set(x, value?.Trim()),
						View = new EditablePropertyViewWrapper<string>(new SimplePropertyView<string>(), null, null)
					};
				}

				// Every other property gets empty rules for its own type.
				return EmptyRules<T>();
			}

			public DeviceLinkParametersPropertyGridRulesGenerator()
				: base()
			{
			}
		}
	}
}
