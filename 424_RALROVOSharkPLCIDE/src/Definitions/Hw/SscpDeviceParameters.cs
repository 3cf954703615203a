/*
 * Declares the settings of an SSCP device as static property definitions. All of them are built
 * with DefineAggregable and keyed by "Device.Sscp.", and most are wrapped in instance accessors
 * that read and write the value stored on this object. The end point setting also drives a derived
 * flag: the overridden ShowLinkProtocolParameters definition reads EndPoint to decide its value.
 * Strings and the controller reference default to null, the address to zero, and the end point to
 * HwConfiguration.
 */
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
	public class SscpDeviceParameters : DeviceParameters
	{
		#region Dependency Properties

		/// <summary>
		/// Stored as a byte, so a device address can only range from 0 to 255.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(SscpDeviceParameters))]
		public static readonly PropertyDefinitionBase<byte> DeviceAddressProperty =
			PropertyDefinitions.DefineAggregable<byte>("Device.Sscp.DeviceAddress", 0, null,
				PropertyFlags.EditableFlags);

		[ItemDefinition]
		[Definition(typeof(SscpDeviceParameters))]
		public static readonly PropertyDefinitionBase<string> UsernameProperty =
			PropertyDefinitions.DefineAggregable<string>("Device.Sscp.Username", null, null, PropertyFlags.EditableFlags);

		[ItemDefinition]
		[Definition(typeof(SscpDeviceParameters))]
		public static readonly PropertyDefinitionBase<string> PasswordProperty =
			PropertyDefinitions.DefineAggregable<string>("Device.Sscp.Password", null, null, PropertyFlags.EditableFlags);

		/// <summary>
		/// ProxyId has a definition and grid metadata but no instance accessor in this class, so it
		/// is read and written through ProxyIdProperty itself.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(SscpDeviceParameters))]
		public static readonly PropertyDefinitionBase<string> ProxyIdProperty =
			PropertyDefinitions.DefineAggregable<string>("Device.Sscp.ProxyId", null, null, PropertyFlags.EditableFlags);

		[ItemDefinition]
		[Definition(typeof(SscpDeviceParameters))]
		public static readonly PropertyDefinitionBase<ItemReference> ControllerProperty =
			PropertyDefinitions.DefineAggregable<ItemReference>("Device.Sscp.Controller", null, null,
				PropertyFlags.EditableFlags);

		/// <summary>
		/// Defaults to HwConfiguration, so a new device reports ShowLinkProtocolParameters as false
		/// until EndPoint is set to Custom.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(SscpDeviceParameters))]
		public static readonly PropertyDefinitionBase<SscpDeviceEndPoint> EndPointProperty =
			PropertyDefinitions.DefineAggregable<SscpDeviceEndPoint>("Device.Sscp.EndPoint", SscpDeviceEndPoint.HwConfiguration, null,
				PropertyFlags.EditableFlags);
		#endregion
		
		#region implemented abstract members of NodeParameters

		public byte DeviceAddress
		{
			get => DeviceAddressProperty.Get(this);
			set => DeviceAddressProperty.Set(this, value);
		}

		public string Username
		{
			get => UsernameProperty.Get(this);
			set => UsernameProperty.Set(this, value);
		}

		public string Password
		{
			get => PasswordProperty.Get(this);
			set => PasswordProperty.Set(this, value);
		}

		public ItemReference Controller
		{
			get => ControllerProperty.Get(this);
			set => ControllerProperty.Set(this, value);
		}

		public SscpDeviceEndPoint EndPoint
		{
			get => EndPointProperty.Get(this);
			set => EndPointProperty.Set(this, value);
		}

		public override Protocol DefiningProtocol => SscpProtocol.Key;

		/// <summary>
		/// Overrides the getter of the shared DeviceParametersProperties.ShowLinkProtocolParameters
		/// for this type with a lambda that compares the item's EndPoint with Custom. For example,
		/// an EndPoint of HwConfiguration gives false and an EndPoint of Custom gives true. No
		/// setter is defined here, so the value follows EndPoint rather than being stored.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(SscpDeviceParameters))]
		public static readonly PropertyDefinitionBase<bool> ShowLinkProtocolParameters =
			PropertyDefinitions.OverrideGet<bool>(DeviceParametersProperties.ShowLinkProtocolParameters,
				x => EndPointProperty.Get(x) == SscpDeviceEndPoint.Custom);

		#endregion
	}
}
