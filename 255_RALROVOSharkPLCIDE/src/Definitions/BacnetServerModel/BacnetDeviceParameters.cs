/*
 * Declares the BACnet server settings stored on a device item, and the editor metadata that
 * describes them. BacnetDeviceParameters holds static property definitions for the device
 * instance, the network address type and address, the management password, the notification
 * classes and a persistent object id map. It ties this parameter set to BacnetServerProtocol.Key.
 * BacnetMetadata refers back to those definitions to set display names, grid order and group
 * names, and to hide internal values from the property grid. It also registers the id map as a
 * standalone part and attaches labels to BacnetDataPointType values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CommandModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.HelperStructures;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.BuildEngine;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.Memories;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;

namespace RALROVO.SharkPLC.IDE.Definitions.BacnetServerModel {
   public class BacnetDeviceParameters : DeviceParameters {
      /// <summary>
      /// Id given to the one notification class created by default. The same number is formatted
      /// into that class's object name, so the default entry gets id 1 and a name built from
      /// "Class_{0}" with 1.
      /// </summary>
      public const byte DefaultNotificationClassId = 1;

      /// <summary>
      /// Aggregable uint with no default supplied here. The grid shows it first, at order 10, as
      /// "Device Instance".
      /// </summary>
      [ItemDefinition]
      [Definition( typeof( BacnetDeviceParameters ) )]
      public static readonly PropertyDefinitionBase<uint> DeviceInstanceProperty = PropertyDefinitions.DefineAggregable<uint>( "Device.Bacnet.DeviceInstance" );

      /// <summary>
      /// Defaults to NetworkAddressType.None, the last enum member (value 9). The address property
      /// below reads this value when it builds its own.
      /// </summary>
      [ItemDefinition]
      [Definition( typeof( BacnetDeviceParameters ) )]
      public static readonly PropertyDefinitionBase<NetworkAddressType> NetworkAddressTypeProperty = PropertyDefinitions.DefineAggregable<NetworkAddressType>( "ServerDevice.Bacnet.NetworkAddressType", NetworkAddressType.None );

      /// <summary>
      /// The default is null. The lambda builds a BacnetNetworkAddress from the type currently
      /// stored on the same item x, which ties the address to NetworkAddressTypeProperty.
      /// BacnetMetadata hides this property from the grid.
      /// </summary>
      [ItemDefinition]
      [Definition( typeof( BacnetDeviceParameters ) )]
      public static readonly PropertyDefinitionBase<BacnetNetworkAddress> NetworkAddressProperty
         = PropertyDefinitions.DefineAggregable<BacnetNetworkAddress>( "ServerDevice.Bacnet.NetworkAddress", null, x => new BacnetNetworkAddress( NetworkAddressTypeProperty.Get( x ) ) );

      /// <summary>
      /// Defined as simple rather than aggregable, unlike the device instance and address
      /// properties. The grid shows it as "Management Password" at order 20.
      /// </summary>
      [ItemDefinition]
      [Definition( typeof( BacnetDeviceParameters ) )]
      public static readonly PropertyDefinitionBase<String> DeviceManagementPassword = PropertyDefinitions.DefineSimple<string>( "Device.Bacnet.DeviceManagementPassword");

      [ItemDefinition]
      [Definition( typeof( BacnetDeviceParameters ) )]
      public static readonly PropertyDefinitionBase<BacnetNotificationClass[]> NotificationClassesProperty
         = new SimplePropertyDefinition<BacnetNotificationClass[]>( "ServerDevice.Bacnet.NotificationClasses", null, x => {
            // Each call builds a new array and a new class object, so items do not share the
            // default list. That list holds exactly one class.
            BacnetNotificationClass ncPrototype1 = new BacnetNotificationClass();

            // Values are set through the property definitions against the object, because
            // BacnetNotificationClass declares no fields of its own.
            BacnetNotificationClassProperties.ClassIdProperty.Set( ncPrototype1, DefaultNotificationClassId );
            BacnetNotificationClassProperties.ObjectNameProperty.Set( ncPrototype1, SH.Format(GT._("Class_{0}"), DefaultNotificationClassId ) );

            return new BacnetNotificationClass[] { ncPrototype1 };
         });

      /// <summary>
      /// Registered under the "hw.server.device" item key rather than a type. Its lambda creates a
      /// new VariableInstanceMap. BacnetMetadata stores the map as the standalone part "idmap" and
      /// hides it from the grid.
      /// </summary>
      [ItemDefinition]
	   [Definition( "hw.server.device" )]
	   public static readonly PropertyDefinitionBase<IPersistentDocument> PersistentObjectIdMapProperty = new SimplePropertyDefinition<IPersistentDocument>( "Device.PersistentObjectIdMap", null, x => new VariableInstanceMap()); 

      /// <inheritdoc />
      public override Protocol DefiningProtocol {
         // Returns the single static Key declared on BacnetServerProtocol rather than creating a
         // protocol object.
         get { return BacnetServerProtocol.Key; }
      }
   }

   internal static class BacnetMetadata
   {
      /// <summary>
      /// Gives labels to ten BacnetDataPointType values. NotSet, AlarmAsMultistate and
      /// EventEnrollment have no entry in this dictionary.
      /// </summary>
      [ItemDefinition]
      [Definition( typeof( Type ) )]
      static readonly MetadataDefinition BacnetObjectEnum_Metadata =
		   MetadataDefinition.Create( typeof( BacnetDataPointType ),
			   MetadataBaseProperties.LocalizationDictionary,
			   new Dictionary<object, string> {
				   {BacnetDataPointType.AnalogInput,GT._("Analog Input")},
				   {BacnetDataPointType.AnalogOutput,GT._("Analog Output")},
				   {BacnetDataPointType.AnalogValue,GT._("Analog Value")},
				   {BacnetDataPointType.BinaryInput,GT._("Binary Input")},
				   {BacnetDataPointType.BinaryOutput,GT._("Binary Output")},
				   {BacnetDataPointType.BinaryValue,GT._("Binary Value")},
				   {BacnetDataPointType.MultistateInput,GT._("Multistate Input")},
				   {BacnetDataPointType.MultistateOutput,GT._("Multistate Output")},
				   {BacnetDataPointType.MultistateValue,GT._("Multistate Value")},
               {BacnetDataPointType.Schedule,GT._("Schedule")}} );

      /// <summary>
      /// Only the address type is visible in the grid; the address value itself stays hidden.
      /// </summary>
      [ItemDefinition]
      [Definition( typeof( PropertyDefinitionBase ) )]
      static readonly MetadataDefinition NetworkAddressPropertyMetadata =
         MetadataDefinition.Create( BacnetDeviceParameters.NetworkAddressProperty, MetadataProperties.HideInPropertyGrid, true );

      [ItemDefinition]
      [Definition( typeof( Type ) )]
      static readonly MetadataDefinition propertymetadata1 =
         MetadataDefinition.Create( typeof( BacnetDeviceParameters ), MetadataProperties.PropertyGridGroupName, GT._( "BACnet Device Parameters" ) );

      /// <summary>
      /// Orders 10, 20 and 30 on the three visible device properties place device instance,
      /// password and address type in that sequence.
      /// </summary>
      [ItemDefinition]
      [Definition( typeof( PropertyDefinitionBase ) )]
      static readonly MetadataDefinition DeviceInstancePropertyMetadata =
         MetadataDefinition.Create( BacnetDeviceParameters.DeviceInstanceProperty, MetadataProperties.DisplayName, GT._( "Device Instance" ),
            MetadataProperties.PropertyGridOrder, 10 );

      [ItemDefinition]
      [Definition( typeof( PropertyDefinitionBase ) )]
      static readonly MetadataDefinition DeviceMgmtPasswordPropertyMetadata =
         MetadataDefinition.Create( BacnetDeviceParameters.DeviceManagementPassword, MetadataProperties.DisplayName, GT._( "Management Password" ),
            MetadataProperties.PropertyGridOrder, 20 );

      [ItemDefinition]
      [Definition( typeof( PropertyDefinitionBase ) )]
      static readonly MetadataDefinition NetworkAddressTypePropertyMetadata =
         MetadataDefinition.Create( BacnetDeviceParameters.NetworkAddressTypeProperty, MetadataProperties.DisplayName, GT._( "Network Address Type" ),
            MetadataProperties.PropertyGridOrder, 30 );

      [ItemDefinition]
		[Definition( typeof( Type ) )]
		static readonly MetadataDefinition propertymetadata2 =
			MetadataDefinition.Create( typeof( BacnetServerProtocol ), MetadataProperties.PropertyGridGroupName, GT._( "BACnet Protocol Parameters" ) );

      [ItemDefinition]
      [Definition( typeof( Type ) )]
      static readonly MetadataDefinition propertymetadata4 =
         MetadataDefinition.Create( typeof( BacnetDataPointDummyProperties ), MetadataProperties.PropertyGridGroupName, GT._( "BACnet Data Point Parameters" ) );

      /// <summary>
      /// Keyed by the same item string as the Definition attribute on
      /// PersistentObjectIdMapProperty, so the "idmap" part attaches to that same item kind.
      /// </summary>
      [ItemDefinition]
      [Definition( typeof( Item ) )]
      static readonly MetadataDefinition m_BacnetDeviceStandalonePartsMetadata =
	      MetadataDefinition.Create( "hw.server.device",
				      MetadataProperties.StandaloneParts, new[] {
                    StandalonePartMetadata.Create<IPersistentDocument>( "idmap", BacnetDeviceParameters.PersistentObjectIdMapProperty,true )
                 } ); 

      /// <summary>
      /// The notification class list is kept out of the property grid, like the network address and
      /// the id map.
      /// </summary>
      [ItemDefinition]
      [Definition( typeof( PropertyDefinitionBase ) )]
      static readonly MetadataDefinition m_NotificationClassesMetadata =
         MetadataDefinition.Create( BacnetDeviceParameters.NotificationClassesProperty,
            MetadataProperties.HideInPropertyGrid, true );

      [ItemDefinition]
      [Definition( typeof( PropertyDefinitionBase ) )]
      static readonly MetadataDefinition m_PersistentObjectIdMapMetadata =
         MetadataDefinition.Create( BacnetDeviceParameters.PersistentObjectIdMapProperty,
            MetadataProperties.HideInPropertyGrid, true );
   }
}
