/*
 * Defines the notification class object kept in a BACnet device's notification class list, the
 * property definitions that hold its values, and the grid metadata for both the class and its view
 * prototype. BacnetNotificationClass declares no fields. Its id, name, description and two
 * priorities are stored through the definitions in BacnetNotificationClassProperties and set
 * against an instance, as BacnetDeviceParameters does for the default class. The metadata class
 * gives those definitions display names and a grid order, and marks the class id read-only.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Definitions.BacnetServerModel
{
   /// <summary>
   /// The serialization type id comes from this attribute, read back through
   /// SerializationGuidAttribute.GetTypeGuid on the runtime type.
   /// </summary>
   [SerializationGuid( "B6218D4C-A353-47CB-B0B8-70313102AB3F" )]
   public class BacnetNotificationClass : PropertyChangedNotifierBase, IRalrovoSerializable, IExposedChangedNotificationMethod
   {
      #region IRalrovoSerializable Members

      /// <summary>
      /// Uses the runtime type name, so a subclass would report its own name.
      /// </summary>
      String IRalrovoSerializable.DefaultName { get { return GetType().Name; } }

      Guid IRalrovoSerializable.TypeId { get { return SerializationGuidAttribute.GetTypeGuid( GetType() ); } }

      void IRalrovoSerializable.ReadFrom(IReader reader) { }

      void IRalrovoSerializable.WriteTo(IWriter writer) { }

      /// <summary>
      /// This explicit implementation forwards to the base class's RaisePropertyChanged, so outside
      /// code can call it only through an interface reference.
      /// </summary>
      void IExposedChangedNotificationMethod.RaisePropertyChanged( string propertyName )
      {
         RaisePropertyChanged( propertyName );
      }

      #endregion IRalrovoSerializable
   }

   public static class BacnetNotificationClassProperties
   {
      /// <summary>
      /// As a byte, the id ranges from 0 to 255; the default class uses 1. The grid shows the id
      /// read-only at order 100.
      /// </summary>
      [ItemDefinition]
      [Definition( typeof( BacnetNotificationClass ) )]
      public static readonly PropertyDefinitionBase<Byte> ClassIdProperty = PropertyDefinitions.DefineSimple<byte>( "NotificationClass.BacnetServer.Id" );

      [ItemDefinition]
      [Definition( typeof(BacnetNotificationClass) )]
      public static readonly PropertyDefinitionBase<String> ObjectNameProperty = PropertyDefinitions.DefineSimple<String>( "NotificationClass.BacnetServer.ObjectName" );

      /// <summary>
      /// Defined third but shown last, because its grid order is 400.
      /// </summary>
      [ItemDefinition]
      [Definition( typeof( BacnetNotificationClass ) )]
      public static readonly PropertyDefinitionBase<String> DescriptionProperty = PropertyDefinitions.DefineSimple<String>( "NotificationClass.BacnetServer.Description" );

      /// <summary>
      /// Defaults to 255 when not set, while the off-normal priority defaults to 192. Both are
      /// bytes, so any value from 0 to 255 fits.
      /// </summary>
      [ItemDefinition]
      [Definition( typeof(BacnetNotificationClass) )]
      public static readonly PropertyDefinitionBase<Byte> NormalPriorityProperty = PropertyDefinitions.DefineSimple<byte>( "NotificationClass.BacnetServer.NormalPriority", 255 );

      [ItemDefinition]
      [Definition( typeof(BacnetNotificationClass) )]
      public static readonly PropertyDefinitionBase<Byte> OffNormalPriorityProperty = PropertyDefinitions.DefineSimple<byte>( "NotificationClass.BacnetServer.OffNormalPriority", 192 );
   }

   public static class BacnetNotificationClassPropertiesMetadata
   {
      [ItemDefinition]
      [Definition( typeof( Type ) )]
      static readonly MetadataDefinition m_BacnetNotificationClassMetadata =
         MetadataDefinition.Create( typeof( BacnetNotificationClass ),
            MetadataProperties.PropertyGridGroupName, GT._( "BACnet Notification Class Properties" ),
            MetadataProperties.EditableInPropertyGrid, true );

      /// <summary>
      /// The view's prototype type gets the same group name and editable flag as
      /// BacnetNotificationClass, so both appear under one heading in the property grid.
      /// </summary>
      [ItemDefinition]
      [Definition( typeof( Type ) )]
      static readonly MetadataDefinition m_NotificationClassPrototypeMetadata =
         MetadataDefinition.Create( typeof( SharkPLC.IDE.Views.BacnetServerEditor.BacnetNotificationClassView.NotificationClassPrototype ),
            MetadataProperties.PropertyGridGroupName, GT._( "BACnet Notification Class Properties" ),
            MetadataProperties.EditableInPropertyGrid, true );

      /// <summary>
      /// Orders 100, 200, 300, 310 and 400 fix the grid sequence: id, object name, normal priority,
      /// off-normal priority, description.
      /// </summary>
      [ItemDefinition]
      [Definition( typeof( PropertyDefinitionBase ) )]
      static readonly MetadataDefinition m_IdMetadata =
         MetadataDefinition.Create( BacnetNotificationClassProperties.ClassIdProperty,
            MetadataProperties.DisplayName, GT._( "Class Id" ),
            MetadataProperties.PropertyGridOrder, 100,
            MetadataProperties.ReadOnlyInPropertyGrid, true );

      [ItemDefinition]
      [Definition( typeof( PropertyDefinitionBase ) )]
      static readonly MetadataDefinition m_ObjectNameMetadata =
         MetadataDefinition.Create( BacnetNotificationClassProperties.ObjectNameProperty,
            MetadataProperties.DisplayName, GT._( "Object Name" ),
            MetadataProperties.PropertyGridOrder, 200 );

      [ItemDefinition]
      [Definition( typeof( PropertyDefinitionBase ) )]
      static readonly MetadataDefinition m_NormalPriorityMetadata =
         MetadataDefinition.Create( BacnetNotificationClassProperties.NormalPriorityProperty,
            MetadataProperties.DisplayName, GT._( "Normal Priority" ),
            MetadataProperties.PropertyGridOrder, 300 );

      [ItemDefinition]
      [Definition( typeof( PropertyDefinitionBase ) )]
      static readonly MetadataDefinition m_OffNormalPriorityMetadata =
         MetadataDefinition.Create( BacnetNotificationClassProperties.OffNormalPriorityProperty,
            MetadataProperties.DisplayName, GT._( "OffNormal Priority" ),
            MetadataProperties.PropertyGridOrder, 310 );

      [ItemDefinition]
      [Definition( typeof( PropertyDefinitionBase ) )]
      static readonly MetadataDefinition m_DescriptionMetadata =
         MetadataDefinition.Create( BacnetNotificationClassProperties.DescriptionProperty,
            MetadataProperties.DisplayName, GT._( "Description" ),
            MetadataProperties.PropertyGridOrder, 400 );
   }
}
