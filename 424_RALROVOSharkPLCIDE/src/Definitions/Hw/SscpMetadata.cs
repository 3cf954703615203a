/*
 * Attaches property-grid metadata to the SSCP property definitions and parameter types. Each
 * private static field pairs one target with alternating key/value arguments for display name,
 * grid order, writability when prototyped and, for some entries, hiding. Property-level entries
 * are tagged Definition(typeof(PropertyDefinitionBase)) and target a single property definition.
 * Type-level entries are tagged Definition(typeof(System.Type)) and set only the grid group name
 * for a whole parameter class or for SscpProtocol. Display strings are passed through GT._.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
	internal static class SscpMetadata
	{
		#region Node Parameter Sscp Group
		/// <summary>
		/// Every group property entry sets IsWritableWhenPrototyped to true. Register as Group
		/// sorts at order 0 and Group Id at order 1.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition RegisterAsGroupMetadata = MetadataDefinition.Create(SscpGroupParameters.RegisterAsGroupProperty, MetadataProperties.DisplayName, GT._("Register as Group"),
			MetadataProperties.PropertyGridOrder, 0, MetadataProperties.IsWritableWhenPrototyped, true);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition RegisteredGroupIdMetadata = MetadataDefinition.Create(SscpGroupParameters.RegisteredGroupIdProperty, MetadataProperties.DisplayName, GT._("Group Id"),
			MetadataProperties.PropertyGridOrder, 1, MetadataProperties.IsWritableWhenPrototyped, true);


		/// <summary>
		/// Binds the "Read Changes Only" label to SscpGroupParameters.ReadChangesOnlyProperty
		/// rather than the base ChangesOnlyProperty. Its grid order of 0 equals that of Register as
		/// Group, so the order value alone does not separate the two.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition ChangesOnlyMetadata = MetadataDefinition.Create(SscpGroupParameters.ReadChangesOnlyProperty, MetadataProperties.DisplayName, GT._("Read Changes Only"),
			MetadataProperties.PropertyGridOrder, 0, MetadataProperties.IsWritableWhenPrototyped, true);
		#endregion
		
		#region NodeParameterSscp
		/// <summary>
		/// CommUid, Offset and Length take orders 0 to 2 and add HideInPropertyGrid set to true, so
		/// they carry display names but are kept out of the grid. Of these four data point entries,
		/// only Source Variable, at order 3, is left visible.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition CommUidMetadata = MetadataDefinition.Create(SscpDataPointParameters.CommUidProperty, MetadataProperties.DisplayName, GT._("CommUid"),
			MetadataProperties.PropertyGridOrder, 0, MetadataProperties.IsWritableWhenPrototyped, true, MetadataProperties.HideInPropertyGrid, true);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition OffsetMetadata = MetadataDefinition.Create(SscpDataPointParameters.OffsetProperty, MetadataProperties.DisplayName, GT._("Offset"),
			MetadataProperties.PropertyGridOrder, 1, MetadataProperties.IsWritableWhenPrototyped, true, MetadataProperties.HideInPropertyGrid, true);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition LengthMetadata = MetadataDefinition.Create(SscpDataPointParameters.LengthProperty, MetadataProperties.DisplayName, GT._("Length"),
			MetadataProperties.PropertyGridOrder, 2, MetadataProperties.IsWritableWhenPrototyped, true, MetadataProperties.HideInPropertyGrid, true);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition VariableMetadata = MetadataDefinition.Create(SscpDataPointParameters.VariableProperty, MetadataProperties.DisplayName, GT._("Source Variable"),
			MetadataProperties.PropertyGridOrder, 3, MetadataProperties.IsWritableWhenPrototyped, true);
		#endregion

		#region NodeParameterEthernet
		/// <summary>
		/// Device entries use grid orders spaced by ten (Controller 0, EndPoint 10, Device Address
		/// 20, User Name 30, Password 40, Proxy ID 50). This spacing leaves room for entries
		/// between them without renumbering.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition ControllerMetadata = MetadataDefinition.Create(SscpDeviceParameters.ControllerProperty, MetadataProperties.DisplayName, GT._("Source Controller"),
			MetadataProperties.PropertyGridOrder, 0,MetadataProperties.IsWritableWhenPrototyped, true);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition EndPointMetadata = MetadataDefinition.Create(SscpDeviceParameters.EndPointProperty, MetadataProperties.DisplayName, GT._("EndPoint"),
			MetadataProperties.PropertyGridOrder, 10, MetadataProperties.IsWritableWhenPrototyped, true);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition AddressMetadata = MetadataDefinition.Create(SscpDeviceParameters.DeviceAddressProperty, MetadataProperties.DisplayName, GT._("Device Address"),
			MetadataProperties.PropertyGridOrder, 20, MetadataProperties.IsWritableWhenPrototyped, true);
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition UsernameMetadata = MetadataDefinition.Create(SscpDeviceParameters.UsernameProperty, MetadataProperties.DisplayName, GT._("User Name"),
			MetadataProperties.PropertyGridOrder, 30, MetadataProperties.IsWritableWhenPrototyped, true);
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition PasswordMetadata = MetadataDefinition.Create(SscpDeviceParameters.PasswordProperty, MetadataProperties.DisplayName, GT._("Password"),
			MetadataProperties.PropertyGridOrder, 40, MetadataProperties.IsWritableWhenPrototyped, true);
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition ProxyIdMetadata = MetadataDefinition.Create(SscpDeviceParameters.ProxyIdProperty, MetadataProperties.DisplayName, GT._("Proxy ID"),
			MetadataProperties.PropertyGridOrder, 50, MetadataProperties.IsWritableWhenPrototyped, true);

		/// <summary>
		/// Sets only the grid group name for the SscpDeviceParameters type, with no order or
		/// writability keys.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(System.Type))]
		private static readonly MetadataDefinition propertymetadata2 = MetadataDefinition.Create(typeof(SscpDeviceParameters),
			MetadataProperties.PropertyGridGroupName, GT._("SSCP Device Parameters"));
		#endregion

		#region Transition Sscp

		/// <summary>
		/// The same kind of type-level entry, giving SscpDataPointParameters its own grid group
		/// name.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(System.Type))]
		private static readonly MetadataDefinition propertymetadata1 = MetadataDefinition.Create(typeof(SscpDataPointParameters),
			MetadataProperties.PropertyGridGroupName, GT._("SSCP Data Point Parameters"));

		#endregion

		#region Code Parameter Sscp Group

		/// <summary>
		/// Gives SscpGroupParameters its grid group name in the same way.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(System.Type))]
		private static readonly MetadataDefinition propertymetadata3 = MetadataDefinition.Create(typeof(SscpGroupParameters),
			MetadataProperties.PropertyGridGroupName, GT._("SSCP Group Parameters"));

		#endregion
		#region Code Parameter SscpProtocol

		/// <summary>
		/// Gives SscpProtocol, the type whose Key every parameter class above returns as
		/// DefiningProtocol, its own grid group name.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(System.Type))]
		private static readonly MetadataDefinition propertymetadata4 = MetadataDefinition.Create(typeof(SscpProtocol),
			MetadataProperties.PropertyGridGroupName, GT._("SSCP Protocol Parameters"));

		#endregion
	}
}
