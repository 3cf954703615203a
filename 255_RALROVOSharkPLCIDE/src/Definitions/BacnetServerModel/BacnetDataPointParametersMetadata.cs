/*
 * Attaches property-grid metadata to the BACnet data point properties: a localized display name
 * and a sort position for each one, and a hide flag for one. Each entry is a static
 * MetadataDefinition carrying the same ItemDefinition and Definition attributes, pairing a
 * property definition with alternating metadata keys and values. The positions put the computed
 * object identifier first at 100, followed by type, instance and name, then the mapped and alarm
 * variables, the notification class, the state settings and value limits, and finally the unit at
 * 800.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;

namespace RALROVO.SharkPLC.IDE.Definitions.BacnetServerModel
{
   /// <summary>
   /// The fields are private and never read in this class; each is only created and tagged with the
   /// attributes.
   /// </summary>
   internal static class BacnetDataPointParametersMetadata
   {

      /// <summary>
      /// The computed identifier sorts ahead of the type and instance it is packed from.
      /// </summary>
      [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
      static readonly MetadataDefinition m_ObjectIdentifierMetadata = MetadataDefinition.Create(BacnetDataPointDummyProperties.ObjectIdentifierProperty,
         MetadataProperties.DisplayName, GT._("Object Identifier"),
         MetadataProperties.PropertyGridOrder, 100
      );

      [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
      static readonly MetadataDefinition m_ObjectTypeMetadata = MetadataDefinition.Create(BacnetDataPointDummyProperties.ObjectTypeProperty,
         MetadataProperties.DisplayName, GT._("Object Type"),
         MetadataProperties.PropertyGridOrder, 200
      );

      [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
      static readonly MetadataDefinition m_ObjectInstanceMetadata = MetadataDefinition.Create(BacnetDataPointDummyProperties.ObjectInstanceProperty,
         MetadataProperties.DisplayName, GT._("Object Instance"),
         MetadataProperties.PropertyGridOrder, 300
      );

      [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
      static readonly MetadataDefinition m_ObjectNameMetadata = MetadataDefinition.Create(BacnetDataPointDummyProperties.ObjectNameProperty,
         MetadataProperties.DisplayName, GT._("Object Name"),
         MetadataProperties.PropertyGridOrder, 400
      );

      /// <summary>
      /// Alarm point and notification class sit at 510 and 515, between the mapped variable at 500
      /// and the state settings at 600.
      /// </summary>
      [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
      static readonly MetadataDefinition m_MappedVariableMetadata = MetadataDefinition.Create(BacnetDataPointDummyProperties.MappedVariableProperty,
         MetadataProperties.DisplayName, GT._("Mapped Variable"),
         MetadataProperties.PropertyGridOrder, 500
      );

      [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
      static readonly MetadataDefinition m_AlarmPointMetadata = MetadataDefinition.Create(BacnetDataPointDummyProperties.AlarmPointProperty,
         MetadataProperties.DisplayName, GT._("Alarm Point"),
         MetadataProperties.PropertyGridOrder, 510
      );

      [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
      static readonly MetadataDefinition m_NotificationClassMetadata = MetadataDefinition.Create(BacnetDataPointDummyProperties.NotificationClassProperty,
         MetadataProperties.DisplayName, GT._("Notification Class"),
         MetadataProperties.PropertyGridOrder, 515
      );

      /// <summary>
      /// Polarity and state mappings both use 600, so these values alone do not fix their relative
      /// order.
      /// </summary>
      [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
      static readonly MetadataDefinition m_PolarityMetadata = MetadataDefinition.Create(BacnetDataPointDummyProperties.PolarityProperty,
         MetadataProperties.DisplayName, GT._("Polarity"),
         MetadataProperties.PropertyGridOrder, 600
      );

      [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
      static readonly MetadataDefinition m_StateMappingsMetadata = MetadataDefinition.Create(BacnetDataPointDummyProperties.StateMappingsProperty,
         MetadataProperties.DisplayName, GT._("State Mappings"),
         MetadataProperties.PropertyGridOrder, 600
      );

      /// <summary>
      /// Limits at 610 and 615 and the true/false texts at 620 and 625 follow the 600 group in that
      /// order.
      /// </summary>
      [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
      static readonly MetadataDefinition m_MinPresValueMetadata = MetadataDefinition.Create(BacnetDataPointDummyProperties.MinPresValueProperty,
         MetadataProperties.DisplayName, GT._("Min Pres Value"),
         MetadataProperties.PropertyGridOrder, 610
      );

      [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
      static readonly MetadataDefinition m_MaxPresValueMetadata = MetadataDefinition.Create(BacnetDataPointDummyProperties.MaxPresValueProperty,
         MetadataProperties.DisplayName, GT._("Max Pres Value"),
         MetadataProperties.PropertyGridOrder, 615
      );

      [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
      static readonly MetadataDefinition m_TrueTextMetadata = MetadataDefinition.Create(BacnetDataPointDummyProperties.TrueTextProperty,
         MetadataProperties.DisplayName, GT._("True Text"),
         MetadataProperties.PropertyGridOrder, 620
      );

      [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
      static readonly MetadataDefinition m_FalseTextMetadata = MetadataDefinition.Create(BacnetDataPointDummyProperties.FalseTextProperty,
         MetadataProperties.DisplayName, GT._("False Text"),
         MetadataProperties.PropertyGridOrder, 625
      );

      /// <summary>
      /// Attached to BacnetUnitProperty, the "&lt;id&gt; &lt;name&gt;" form, rather than to the raw
      /// UnitsProperty string it is derived from.
      /// </summary>
      [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
      static readonly MetadataDefinition m_UnitsMetadata = MetadataDefinition.Create(BacnetDataPointDummyProperties.BacnetUnitProperty,
         MetadataProperties.DisplayName, GT._("Units"),
         MetadataProperties.PropertyGridOrder, 800
      );


      /// <summary>
      /// Carries only the hide flag, with no display name or order, and marks this property hidden
      /// even though its definition has the ShowInPropertyGrid flag.
      /// </summary>
      [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
      static readonly MetadataDefinition m_IsObjectIdentifierValidMetadata = MetadataDefinition.Create(BacnetDataPointDummyProperties.IsObjectIdentifierValidProperty,
          MetadataProperties.HideInPropertyGrid, true
      );

   }
}
