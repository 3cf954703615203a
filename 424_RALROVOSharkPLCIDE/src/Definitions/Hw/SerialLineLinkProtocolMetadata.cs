/*
 * Supplies property-grid metadata for the serial link protocol. One type-level entry names the
 * group that holds its properties, and seven property-level entries each give a translated display
 * name, a hint and a position in that group. Each entry is a static readonly MetadataDefinition
 * that carries only the ItemDefinition and Definition attributes. The class itself never reads any
 * of these fields.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
	internal static class SerialLineLinkProtocolMetadata
	{
		/// <summary>
		/// Definition(typeof(Type)) marks this entry as metadata for the SerialLineLinkProtocol
		/// type as a whole, while the entries below use PropertyDefinitionBase for single
		/// properties. It sets the group name under which all seven properties appear.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		private static readonly MetadataDefinition propertymetadata6 =
			MetadataDefinition.Create(typeof(SerialLineLinkProtocol),
				MetadataProperties.PropertyGridGroupName, GT._("Serial Line Parameters"));

		/// <summary>
		/// The PropertyGridOrder values run from 1 to 7 across the seven entries and fix the row
		/// order in the group, from the port number first to flow control last. A new property
		/// needs its own free number to land in a chosen place.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition SerialLineLinkProtocol_ComPort_Meatadata =
			MetadataDefinition.Create(SerialLineLinkProtocol.ComPortProperty,
				MetadataProperties.DisplayName, GT._("Port Number"),
				MetadataProperties.Hint, GT._("COM Port Number"),
				MetadataProperties.PropertyGridOrder, 1);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition SerialLineLinkProtocol_BaudRate_Meatadata =
			MetadataDefinition.Create(SerialLineLinkProtocol.BaudRateProperty,
				MetadataProperties.DisplayName, GT._("Baud Rate"),
				MetadataProperties.Hint, GT._("Baud Rate"),
				MetadataProperties.PropertyGridOrder, 2);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition SerialLineLinkProtocol_DataBits_Meatadata =
			MetadataDefinition.Create(SerialLineLinkProtocol.DataBitsProperty,
				MetadataProperties.DisplayName, GT._("Data Bits"),
				MetadataProperties.Hint, GT._("Data Bits"),
				MetadataProperties.PropertyGridOrder, 3);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition SerialLineLinkProtocol_Parity_Meatadata =
			MetadataDefinition.Create(SerialLineLinkProtocol.ParityProperty,
				MetadataProperties.DisplayName, GT._("Parity"),
				MetadataProperties.Hint, GT._("Parity"),
				MetadataProperties.PropertyGridOrder, 4);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition SerialLineLinkProtocol_StopBits_Meatadata =
			MetadataDefinition.Create(SerialLineLinkProtocol.StopBitsProperty,
				MetadataProperties.DisplayName, GT._("Stop Bits"),
				MetadataProperties.Hint, GT._("Stop Bits"),
				MetadataProperties.PropertyGridOrder, 5);

		/// <summary>
		/// This is the one hint that says more than its display name: it tells the user that one
		/// choice keeps whatever mode the PLC already has.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition SerialLineLinkProtocol_Mode_Meatadata =
			MetadataDefinition.Create(SerialLineLinkProtocol.ModeProperty,
				MetadataProperties.DisplayName, GT._("Mode (RS-232/RS-485)"),
				MetadataProperties.Hint, GT._("Do not change: Keeps existing mode set in the PLC"),
				MetadataProperties.PropertyGridOrder, 6);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition SerialLineLinkProtocol_FlowControl_Meatadata =
			MetadataDefinition.Create(SerialLineLinkProtocol.FlowControlProperty,
				MetadataProperties.DisplayName, GT._("Flow Control"),
				MetadataProperties.Hint, GT._("Flow Control"),
				MetadataProperties.PropertyGridOrder, 7);
	}
}
