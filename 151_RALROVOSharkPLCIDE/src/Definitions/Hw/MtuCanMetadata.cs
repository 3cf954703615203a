/*
 * Registers property-grid metadata for the MTU CAN model. Individual property definitions get
 * display names and order numbers, and each of the four MTU CAN parameter classes gets a group
 * name. Property entries are tagged Definition(typeof(PropertyDefinitionBase)) and keyed by a
 * property definition. Group entries are tagged Definition(typeof(Type)) and keyed by a
 * System.Type, which is why System is imported. All fields are private and are not read inside the
 * class.
 */
using System;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

using RALROVO.SharkPLC.IDE.Definitions.Hw.CanLink;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

using static RALROVO.SharkPLC.IDE.Definitions.MetadataProperties;
using static RALROVO.Core.Gettext.GT;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
	internal static class MtuCanMetadata
	{

		/// <summary>
		/// MasterAddress belongs to MtuCanProtocol and DeviceAddress to MtuCanDeviceParameters, and
		/// both use order 5. The two classes receive different group names below, so the shared
		/// number falls under separate owners.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition MasterAddressMetadata = MetadataDefinition.Create(
			MtuCanProtocol.MasterAddressProperty,
			DisplayName, _("Master Address"),
			PropertyGridOrder, 5
		);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition DeviceAddressMetadata = MetadataDefinition.Create(
			MtuCanDeviceParameters.DeviceAddressProperty,
			DisplayName, _("Device Address"),
			PropertyGridOrder, 5
		);

		/// <summary>
		/// Device settings use orders 5, 10 and 20, and the datapoint parser settings continue at
		/// 21, 22 and 23. The only gaps are among the device entries, so a new datapoint field
		/// after ByteCount would take 24 or above.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition MgmtFramePeriodMetadata = MetadataDefinition.Create(
			MtuCanDeviceParameters.MgmtFramePeriodProperty,
			DisplayName, _("Management Frame Send Period"),
			PropertyGridOrder, 10
		);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition MgmtTimeoutMetadata = MetadataDefinition.Create(
			MtuCanDeviceParameters.MgmtTimeoutProperty,
			DisplayName, _("Management Timeout"),
			PropertyGridOrder, 20
		);

		/// <summary>
		/// The three parser settings (data offset, bit offset and multi-byte length) come from
		/// MtuCanDataPointParameters, not from the device parameters above.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition OffsetMetadata = MetadataDefinition.Create(
			MtuCanDataPointParameters.DataOffsetProperty,
			DisplayName, _("Data Offset (Parser)"),
			PropertyGridOrder, 21
		);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition BitOffsetMetadata = MetadataDefinition.Create(
			MtuCanDataPointParameters.BitOffsetProperty,
			DisplayName, _("Bit Offset (Parser)"),
			PropertyGridOrder, 22
		);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition ByteCountMetadata = MetadataDefinition.Create(
			MtuCanDataPointParameters.ByteCountProperty,
			DisplayName, _("MultiByte Length (Parser)"),
			PropertyGridOrder, 23
		);

		/// <summary>
		/// These entries use typeof, which the compiler checks, so renaming a parameter class keeps
		/// them in step. The property definitions are different: they are identified by string
		/// keys.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		private static readonly MetadataDefinition DeviceParametersMetadata = MetadataDefinition.Create(
			typeof(MtuCanDeviceParameters),
			PropertyGridGroupName, _("MTU (CAN) device parameters")
		);

		[ItemDefinition]
		[Definition(typeof(Type))]
		private static readonly MetadataDefinition DataPointMetadata = MetadataDefinition.Create(
			typeof(MtuCanDataPointParameters),
			PropertyGridGroupName, _("MTU (CAN) datapoint parameters")
		);

		[ItemDefinition]
		[Definition(typeof(Type))]
		private static readonly MetadataDefinition GroupParametersMetadata = MetadataDefinition.Create(
			typeof(MtuCanGroupParameters),
			PropertyGridGroupName, _("MTU (CAN) group parameters")
		);

		[ItemDefinition]
		[Definition(typeof(Type))]
		private static readonly MetadataDefinition ProtocolMetadata = MetadataDefinition.Create(
			typeof(MtuCanProtocol),
			PropertyGridGroupName, _("MTU (CAN) protocol parameters")
		);
	}
}
