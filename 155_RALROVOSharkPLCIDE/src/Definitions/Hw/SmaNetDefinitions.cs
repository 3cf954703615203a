/*
 * Describes the SmaNet communication protocol to the IDE's solution model. SmaNetProtocol names
 * it, allows only a serial line as its link and fills in serial defaults. Three parameter classes
 * define the typed properties kept on devices, data points and groups. The group class reuses the
 * data-point definitions for channel type, channel index and write PQ type, so both levels refer
 * to the same property objects. SmaNetMetadata attaches translated display names, property-grid
 * order and grid group headings to these definitions and to the parameter types.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.SmaNet;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
	using Core.Gettext;

	/// <summary>
	/// Every field is private and never read inside this class; each is marked with ItemDefinition
	/// and Definition so that it can be discovered through those attributes.
	/// </summary>
	internal static class SmaNetMetadata
	{
		/// <summary>
		/// Each property entry pairs a property definition with a translated DisplayName and a
		/// PropertyGridOrder rank: channel type is 0, and channel index and write PQ type are both
		/// 1.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition ChannelTypeMetadata = MetadataDefinition.Create(SmaNetGroupParameters.ChannelTypeProperty,
			MetadataProperties.DisplayName, GT._("Channel type"),
			MetadataProperties.PropertyGridOrder, 0);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition ChannelIndex = MetadataDefinition.Create(SmaNetGroupParameters.ChannelIndexProperty,
			MetadataProperties.DisplayName, GT._("Channel index"),
			MetadataProperties.PropertyGridOrder, 1);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition WritePQType = MetadataDefinition.Create(SmaNetGroupParameters.WritePQType,
			MetadataProperties.DisplayName, GT._("Write PQ type"),
			MetadataProperties.PropertyGridOrder, 1);


		/// <summary>
		/// These two entries point at SmaNetDataPointParameters properties directly rather than at
		/// group aliases, and they take grid orders 20 and 22.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition DataOffsetMetadata = MetadataDefinition.Create(SmaNetDataPointParameters.DataOffsetProperty,
			MetadataProperties.DisplayName, GT._("Data offset"),
			MetadataProperties.PropertyGridOrder, 20);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition ByteCountMetadata = MetadataDefinition.Create(SmaNetDataPointParameters.ByteCountProperty,
			MetadataProperties.DisplayName, GT._("Byte count"),
			MetadataProperties.PropertyGridOrder, 22);

		/// <summary>
		/// Unlike the channel and data-point entries, the three device entries also set
		/// IsWritableWhenPrototyped to true.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition DeviceAddressMetadata = MetadataDefinition.Create(SmaNetDeviceParameters.DeviceAddress,
			MetadataProperties.DisplayName, GT._("Device address"),
			MetadataProperties.PropertyGridOrder, 0,
			MetadataProperties.IsWritableWhenPrototyped, true);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition SerialNumber = MetadataDefinition.Create(SmaNetDeviceParameters.SerialNumber,
			MetadataProperties.DisplayName, GT._("Serial number"),
			MetadataProperties.PropertyGridOrder, 1,
			MetadataProperties.IsWritableWhenPrototyped, true);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition DeviceType = MetadataDefinition.Create(SmaNetDeviceParameters.DeviceType,
			MetadataProperties.DisplayName, GT._("Device type"),
			MetadataProperties.PropertyGridOrder, 2,
			MetadataProperties.IsWritableWhenPrototyped, true);

		/// <summary>
		/// Entries keyed by a parameter class rather than a property carry only a
		/// PropertyGridGroupName, which supplies the grid heading for that class.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		private static readonly MetadataDefinition SmaNetDeviceParametersMetadata = MetadataDefinition.Create(typeof(SmaNetDeviceParameters),
			MetadataProperties.PropertyGridGroupName, GT._("SmaNet device parameters"));

		[ItemDefinition]
		[Definition(typeof(Type))]
		private static readonly MetadataDefinition SmaNetDataPointMetadata = MetadataDefinition.Create(typeof(SmaNetDataPointParameters),
			MetadataProperties.PropertyGridGroupName, GT._("SmaNet datapoint parameters"));

		[ItemDefinition]
		[Definition(typeof(Type))]
		private static readonly MetadataDefinition SmaNetGroupParametersMetadata = MetadataDefinition.Create(typeof(SmaNetGroupParameters),
			MetadataProperties.PropertyGridGroupName, GT._("SmaNet group parameters"));

		[ItemDefinition]
		[Definition(typeof(Type))]
		private static readonly MetadataDefinition SmaNetProtocolMetadata = MetadataDefinition.Create(typeof(SmaNetProtocol),
			MetadataProperties.PropertyGridGroupName, GT._("SmaNet protocol parameters"));
	}

	/// <summary>
	/// Protocol strategy for SmaNet. Key is the shared instance returned by SmaNetGroupParameters,
	/// while device and data-point parameters each construct their own SmaNetProtocol.
	/// </summary>
	public class SmaNetProtocol : Protocol
	{
		public static readonly Protocol Key = new SmaNetProtocol();

		/// <summary>
		/// The operation-class flags of a group's write command (written from its caller, the SMA Net
		/// deploy, which ORs the write PQ type into their low byte): the value chosen puts the class in the high byte.
		/// </summary>
		public enum SmaNetOperationClassConfigKey : ushort
		{
			/// <summary>
			/// The low byte is zero, so a byte ORed into it survives unchanged; for example, 0x0100
			/// | 0x05 gives 0x0105.
			/// </summary>
			SPECSPEC = 0x0100,
		}

		/// <summary>
		/// Kind and Name are constant strings: "communication" classifies the protocol and "SmaNet"
		/// names it.
		/// </summary>
		public override string Kind
		{
			get
			{
				return "communication";
			}
		}

		public override string Name
		{
			get
			{
				return "SmaNet";
			}
		}

		public override IEnumerable<Protocol> SupportedCoProtocols
		{
			get
			{
				return m_SupportedCoProtocols;
			}
		}

		/// <summary>
		/// The array is built per instance and lists only the serial line link protocol, so SmaNet
		/// is offered over no other link.
		/// </summary>
		private Protocol[] m_SupportedCoProtocols = new Protocol[]
		{
			SerialLineLinkProtocol.Key
		};

		private List<ProtocolParametersInitializer> m_ParametersInitializator;

		/// <summary>
		/// The list is created on the first read and reused afterwards; it holds a single
		/// initializer, tied to the serial line co-protocol.
		/// </summary>
		protected override IEnumerable<ProtocolParametersInitializer> ParametersInitializator
		{
			get
			{
				if (m_ParametersInitializator == null)
				{
					m_ParametersInitializator = new List<ProtocolParametersInitializer>
					{
						new ProtocolParametersInitializer
						{
							Protocol = SerialLineLinkProtocol.Key,
							Initializer = delegate(object dp, PropertyDefinitionBase prop)
							{
								// The initializer acts only when the property being initialized
								// equals ChannelProperties.LinkProtocol; for every other property
								// it does nothing.
								if (prop.Equals(ChannelProperties.LinkProtocol))
								{
									// The link defaults become 9600 baud, 8 data bits, no parity
									// and one stop bit, the usual 8N1 serial framing.
									SerialLineLinkProtocol.BaudRateProperty.Set(dp, SerialPortBaudRates.CBR_9600);
									SerialLineLinkProtocol.DataBitsProperty.Set(dp, (uint)8);
									SerialLineLinkProtocol.ParityProperty.Set(dp, Parity.None);
									SerialLineLinkProtocol.StopBitsProperty.Set(dp, StopBits.One);
								}
							}
						}
					};
				}
				return m_ParametersInitializator;
			}
		}
	}

	/// <summary>
	/// SmaNet device metadata definitions
	/// </summary>
	public class SmaNetDeviceParameters : DeviceParameters
	{
		/// <summary>
		/// The address is a ushort that defaults to 0. Like the serial number and device type, it
		/// is aggregable and flagged RuntimeManaged, PersistentNotCached and StoredInImage.
		/// </summary>
		[Definition(typeof(SmaNetDeviceParameters))]
		[ItemDefinition]
		/// <summary>
		/// SmaNet device physical address property
		/// </summary>
		public static readonly PropertyDefinitionBase<ushort> DeviceAddress = PropertyDefinitions.DefineAggregable("Device.SmaNet.Address", (ushort)0, null, PropertyFlags.RuntimeManaged | PropertyFlags.PersistentNotCached | PropertyFlags.StoredInImage | PropertyFlags.PersistentNotCached);

		/// <summary>
		/// The serial number is a uint that defaults to 0u; it is the second value passed to
		/// IDeviceNamingGenerator.GetDeviceName.
		/// </summary>
		[Definition(typeof(SmaNetDeviceParameters))]
		[ItemDefinition]
		/// <summary>
		/// SmaNet device serial number property
		/// </summary>
		public static readonly PropertyDefinitionBase<uint> SerialNumber = PropertyDefinitions.DefineAggregable("Device.SmaNet.SerialNumber", 0u, null, PropertyFlags.RuntimeManaged | PropertyFlags.PersistentNotCached | PropertyFlags.StoredInImage | PropertyFlags.PersistentNotCached);
		/// <summary>
		/// The device type defaults to null, so anything that reads it before a value is set
		/// receives null rather than an empty string.
		/// </summary>
		[Definition(typeof(SmaNetDeviceParameters))]
		[ItemDefinition]
		/// <summary>
		/// SmaNet device type property
		/// </summary>
		public static readonly PropertyDefinitionBase<string> DeviceType = PropertyDefinitions.DefineAggregable("Device.SmaNet.DeviceType", null as string, null, PropertyFlags.RuntimeManaged | PropertyFlags.PersistentNotCached | PropertyFlags.StoredInImage | PropertyFlags.PersistentNotCached);

		/// <summary>
		/// SmaNet protocol strategy
		/// </summary>
		private Protocol m_DefiningProtocol = new SmaNetProtocol();
		/// <summary>
		/// Returns the SmaNetProtocol created for this parameters object, which is a different
		/// object from SmaNetProtocol.Key.
		/// </summary>
		public override Protocol DefiningProtocol
		{
			get
			{
				return m_DefiningProtocol;
			}
		}
	}

	/// <summary>
	/// Channel type, channel index and write PQ type are internal here and made public through
	/// SmaNetGroupParameters; their keys begin with "Group.". Data offset and byte count use
	/// "DataPoint." keys and carry only RuntimeManaged, without the persistence and image flags the
	/// other properties have.
	/// </summary>
	public class SmaNetDataPointParameters : DataPointParameters
	{
		/// <summary>
		/// SmaNet datapoint channel type property
		/// </summary>
		[Definition(typeof(SmaNetDataPointParameters))]
		internal static readonly PropertyDefinitionBase<ushort> ChannelType = PropertyDefinitions.DefineSimple<ushort>("Group.SmaNet.ChannelType", 0, null, PropertyFlags.RuntimeManaged | PropertyFlags.PersistentNotCached | PropertyFlags.StoredInImage | PropertyFlags.PersistentNotCached);

		/// <summary>
		/// SmaNet datapoint channel index property
		/// </summary>
		[Definition(typeof(SmaNetDataPointParameters))]
		[ItemDefinition]
		internal static readonly PropertyDefinitionBase<byte> ChannelIndex = PropertyDefinitions.DefineSimple<byte>("Group.SmaNet.ChannelIndex", (byte)0, null, PropertyFlags.RuntimeManaged | PropertyFlags.PersistentNotCached | PropertyFlags.StoredInImage | PropertyFlags.PersistentNotCached);

		/// <summary>
		/// SmaNet datapoint write PQ type property
		/// </summary>
		[Definition(typeof(SmaNetDataPointParameters))]
		[ItemDefinition]
		internal static readonly PropertyDefinitionBase<WritePQType> WritePQType = PropertyDefinitions.DefineSimple<WritePQType>("Group.SmaNet.WritePQType", RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.SmaNet.WritePQType.Undefined, null, PropertyFlags.RuntimeManaged | PropertyFlags.PersistentNotCached | PropertyFlags.StoredInImage | PropertyFlags.PersistentNotCached);

		/// <summary>
		/// SmaNet datapoint offset property
		/// </summary>
		[Definition(typeof(SmaNetDataPointParameters))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<ushort> DataOffsetProperty = PropertyDefinitions.DefineSimple<ushort>("DataPoint.SmaNet.DataOffset", (ushort)0, null, PropertyFlags.RuntimeManaged);

		/// <summary>
		/// SmaNet datapoint byte count property
		/// </summary>
		[Definition(typeof(SmaNetDataPointParameters))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<ushort> ByteCountProperty = PropertyDefinitions.DefineSimple<ushort>("DataPoint.SmaNet.ByteCount", (ushort)0, null, PropertyFlags.RuntimeManaged);

		/// <summary>
		/// Like the device parameters, this returns its own SmaNetProtocol instance rather than the
		/// shared Key.
		/// </summary>
		public override Protocol DefiningProtocol
		{
			get
			{
				return m_DefiningProtocol;
			}
		}

		private Protocol m_DefiningProtocol = new SmaNetProtocol();
	}

	/// <summary>
	/// The three public fields are the same definition objects as the data-point ones. A value set
	/// through ChannelTypeProperty is therefore stored under "Group.SmaNet.ChannelType", the same
	/// key SmaNetDataPointParameters.ChannelType uses.
	/// </summary>
	public class SmaNetGroupParameters : GroupParameters
	{
		/// <summary>
		/// Ties SmaNet groups to SmaNetDataPointParameters as the parameter type they match.
		/// </summary>
		public override Type MatchParameterType
		{
			get
			{
				return typeof(SmaNetDataPointParameters);
			}
		}

		/// <summary>
		/// Returns the static SmaNetProtocol.Key instead of creating an instance per object.
		/// </summary>
		public override Protocol DefiningProtocol
		{
			get
			{
				return SmaNetProtocol.Key;
			}
		}

		/// <summary>
		/// SmaNet datapoint channel type property
		/// </summary>
		[Definition(typeof(SmaNetGroupParameters))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<ushort> ChannelTypeProperty = SmaNetDataPointParameters.ChannelType;

		/// <summary>
		/// SmaNet datapoint channel index property
		/// </summary>
		[Definition(typeof(SmaNetGroupParameters))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<byte> ChannelIndexProperty = SmaNetDataPointParameters.ChannelIndex;

		/// <summary>
		/// SmaNet datapoint write PQ type property
		/// </summary>
		[Definition(typeof(SmaNetGroupParameters))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<WritePQType> WritePQType = SmaNetDataPointParameters.WritePQType;
	}
}
