/*
 * Holds the KBUS settings for one device on the bus, bound to KbusProtocol.Key like the group and
 * data point parameter classes. It defines 16 static properties through
 * PropertyDefinitions.DefineSimple, covering position, type and identity, I/O area sizes, channel
 * layout, diagnostics and power. Every definition uses the same four flags: hidden, ignored by
 * build, editable by the user, and affecting rebuild. Keys follow the pattern "Device.Kbus." plus
 * a name, and the enum-typed values come from the KBUS driver namespace.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
	using ApplicationModel.Definitions.CompositionAttributes;
	using ApplicationModel.Infrastructure.Document;
	using ExecutableImage.Communications.Drivers.Client.Kbus;
	using SolutionModel;

	public class KbusDeviceParameters : DeviceParameters
	{
		#region public members

		/// <summary>
		/// Returns the same singleton as the group and data point classes, so all three KBUS
		/// parameter kinds resolve to one protocol instance.
		/// </summary>
		public override Protocol DefiningProtocol => KbusProtocol.Key;

		#endregion public members

		#region properties

		[ItemDefinition]
		[Definition(typeof(KbusDeviceParameters))]
		public static readonly PropertyDefinitionBase<uint> PositionOnBusProperty =
			PropertyDefinitions.DefineSimple("Device.Kbus.DevicePositionOnBus",
											 0U,
											 null,
											 PropertyFlags.Hidden | PropertyFlags.IgnoreBuild
											 | PropertyFlags.EditableByUser | PropertyFlags.AffectRebuild);

		[ItemDefinition]
		[Definition(typeof(KbusDeviceParameters))]
		public static readonly PropertyDefinitionBase<KbusDeviceType> DeviceTypeProperty =
			PropertyDefinitions.DefineSimple("Device.Kbus.DeviceType",
											 KbusDeviceType.AnalogInput,
											 null,
											 PropertyFlags.Hidden | PropertyFlags.IgnoreBuild
											 | PropertyFlags.EditableByUser | PropertyFlags.AffectRebuild);

		[ItemDefinition]
		[Definition(typeof(KbusDeviceParameters))]
		public static readonly PropertyDefinitionBase<ushort> DeviceTypeIdProperty =
			PropertyDefinitions.DefineSimple("Device.Kbus.DeviceTypeId",
											 (ushort)0.0f,
											 null,
											 PropertyFlags.Hidden |
											 PropertyFlags.IgnoreBuild | PropertyFlags.EditableByUser |
											 PropertyFlags.AffectRebuild);

		[ItemDefinition]
		[Definition(typeof(KbusDeviceParameters))]
		public static readonly PropertyDefinitionBase<KbusSeries> DeviceSeriesProperty =
			PropertyDefinitions.DefineSimple("Device.Kbus.DeviceSeries",
											 (KbusSeries)0,
											 null,
											 PropertyFlags.Hidden | PropertyFlags.IgnoreBuild
											 | PropertyFlags.EditableByUser | PropertyFlags.AffectRebuild);

		[ItemDefinition]
		[Definition(typeof(KbusDeviceParameters))]
		public static readonly PropertyDefinitionBase<uint> DeviceVariantProperty =
			PropertyDefinitions.DefineSimple("Device.Kbus.DeviceVariant",
											 0U,
											 null,
											 PropertyFlags.Hidden | PropertyFlags.IgnoreBuild
											 | PropertyFlags.EditableByUser | PropertyFlags.AffectRebuild);

		[ItemDefinition]
		[Definition(typeof(KbusDeviceParameters))]
		public static readonly PropertyDefinitionBase<byte> DeviceVariant2Property =
			PropertyDefinitions.DefineSimple("Device.Kbus.DeviceVariant2",
											 (byte)0,
											 null,
											 PropertyFlags.Hidden | PropertyFlags.IgnoreBuild
											 | PropertyFlags.EditableByUser | PropertyFlags.AffectRebuild);

		[ItemDefinition]
		[Definition(typeof(KbusDeviceParameters))]
		public static readonly PropertyDefinitionBase<ushort> DataInAreaSizeProperty =
					   PropertyDefinitions.DefineSimple("Device.Kbus.DataInAreaSize",
														(ushort)0.0f,
														null,
														PropertyFlags.Hidden |
														PropertyFlags.IgnoreBuild | PropertyFlags.EditableByUser |
														PropertyFlags.AffectRebuild);

		[ItemDefinition]
		[Definition(typeof(KbusDeviceParameters))]
		public static readonly PropertyDefinitionBase<ushort> DataOutAreaSizeProperty =
					   PropertyDefinitions.DefineSimple("Device.Kbus.DataOutAreaSize",
														(ushort)0.0f,
														null,
														PropertyFlags.Hidden |
														PropertyFlags.IgnoreBuild | PropertyFlags.EditableByUser |
														PropertyFlags.AffectRebuild);

		[ItemDefinition]
		[Definition(typeof(KbusDeviceParameters))]
		public static readonly PropertyDefinitionBase<bool> HighLevelApiProperty =
			PropertyDefinitions.DefineSimple("Device.Kbus.HighLevelApi",
											 false,
											 null,
											 PropertyFlags.Hidden | PropertyFlags.IgnoreBuild
											 | PropertyFlags.EditableByUser | PropertyFlags.AffectRebuild);

		[ItemDefinition]
		[Definition(typeof(KbusDeviceParameters))]
		public static readonly PropertyDefinitionBase<ushort> PasswordForRegisterCommunicationProperty =
							PropertyDefinitions.DefineSimple("Device.Kbus.PasswordForRegisterCommunication",
															 (ushort)0.0f,
															 null,
															 PropertyFlags.Hidden |
															 PropertyFlags.IgnoreBuild | PropertyFlags.EditableByUser |
															 PropertyFlags.AffectRebuild);

		[ItemDefinition]
		[Definition(typeof(KbusDeviceParameters))]
		public static readonly PropertyDefinitionBase<KbusDiagnostics> DiagnosticsSourceProperty =
			PropertyDefinitions.DefineSimple("Device.Kbus.DiagnosticsSource",
											 (KbusDiagnostics)0,
											 null,
											 PropertyFlags.Hidden | PropertyFlags.IgnoreBuild
											 | PropertyFlags.EditableByUser | PropertyFlags.AffectRebuild);

		[ItemDefinition]
		[Definition(typeof(KbusDeviceParameters))]
		public static readonly PropertyDefinitionBase<byte> ChannelCountProperty =
								   PropertyDefinitions.DefineSimple("Device.Kbus.ChannelCount",
																	(byte)0.0f,
																	null,
																	PropertyFlags.Hidden |
																	PropertyFlags.IgnoreBuild | PropertyFlags.EditableByUser |
																	PropertyFlags.AffectRebuild);

		[ItemDefinition]
		[Definition(typeof(KbusDeviceParameters))]
		public static readonly PropertyDefinitionBase<byte> RawChannelSpacingProperty =
								   PropertyDefinitions.DefineSimple("Device.Kbus.RawChannelSpacing",
																	(byte)0.0f,
																	null,
																	PropertyFlags.Hidden |
																	PropertyFlags.IgnoreBuild | PropertyFlags.EditableByUser |
																	PropertyFlags.AffectRebuild);

		[ItemDefinition]
		[Definition(typeof(KbusDeviceParameters))]
		public static readonly PropertyDefinitionBase<byte> PiFormatProperty =
								   PropertyDefinitions.DefineSimple("Device.Kbus.PiFormat",
																	(byte)0.0f,
																	null,
																	PropertyFlags.Hidden |
																	PropertyFlags.IgnoreBuild | PropertyFlags.EditableByUser |
																	PropertyFlags.AffectRebuild);

		[ItemDefinition]
		[Definition(typeof(KbusDeviceParameters))]
		public static readonly PropertyDefinitionBase<KbusPowerContacts> PowerContactsProperty =
			PropertyDefinitions.DefineSimple("Device.Kbus.PowerContacts",
											 KbusPowerContacts.None,
											 null,
											 PropertyFlags.Hidden | PropertyFlags.IgnoreBuild
											 | PropertyFlags.EditableByUser | PropertyFlags.AffectRebuild);

		[ItemDefinition]
		[Definition(typeof(KbusDeviceParameters))]
		public static readonly PropertyDefinitionBase<int> PowerConsumptionInMaProperty =
			PropertyDefinitions.DefineSimple("Device.Kbus.PowerConsumptionInMa",
											 0,
											 null,
											 PropertyFlags.Hidden | PropertyFlags.IgnoreBuild
											 | PropertyFlags.EditableByUser | PropertyFlags.AffectRebuild);

		#endregion properties
	}
}
