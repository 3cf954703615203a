/*
 * Registers property grid metadata for the M-Bus parameter properties and types. Each private
 * static readonly field passes one property or type, followed by settings, to
 * MetadataDefinition.Create, and the attributes from the composition namespace mark that field.
 * Property entries carry a translated display name and a PropertyGridOrder number. The four type
 * entries at the end give each parameter class its group heading, and the collision detection
 * entry localizes enum values. The _ lookups run once, when the static fields are initialized, so
 * labels take the language active at that moment.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using static RALROVO.Core.Gettext.GT;
using RALROVO.ApplicationModel.Infrastructure.Document;
using TargetElementP = RALROVO.SharkPLC.IDE.Definitions.MetadataProperties;
using GT = RALROVO.Core.Gettext.GT;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Mbus;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
   /// <summary>
   /// Declared without an access modifier at namespace level, so the class is internal to its
   /// assembly; its fields are private and no member here reads them.
   /// </summary>
   static class MbusMetadata
   {
      //--- Property group: Telegram
      [ItemDefinition]
      [Definition(typeof(PropertyDefinitionBase))]
      static readonly MetadataDefinition TelegramNoMetadata = MetadataDefinition.Create(MbusGroupParameters.TelegramNoProperty, TargetElementP.DisplayName, _("Telegram Number"), TargetElementP.PropertyGridOrder, 0);
      /// <summary>
      /// Orders in the telegram group run 0 to 3, counting from the Telegram Number entry above. A
      /// new entry placed between two existing ones needs a number between theirs, or the later
      /// entries must shift.
      /// </summary>
      [ItemDefinition]
      [Definition(typeof(PropertyDefinitionBase))]
      static readonly MetadataDefinition ResponseTimeoutMetadata = MetadataDefinition.Create(MbusGroupParameters.ResponseTimeoutProperty, TargetElementP.DisplayName, _("Response Timeout"), TargetElementP.PropertyGridOrder, 1);
      /// <summary>
      /// The arguments after the property are passed as alternating key and value: here DisplayName
      /// takes the translated label and PropertyGridOrder takes 2.
      /// </summary>
      [ItemDefinition]
      [Definition(typeof(PropertyDefinitionBase))]
      static readonly MetadataDefinition ResponseStructureMetadata = MetadataDefinition.Create(MbusGroupParameters.ResponseStructureProperty, TargetElementP.DisplayName, _("Response Structure"), TargetElementP.PropertyGridOrder, 2);
      [ItemDefinition]
      [Definition(typeof(PropertyDefinitionBase))]
      static readonly MetadataDefinition UseOffsetForValuesMetadata = MetadataDefinition.Create(MbusGroupParameters.UseOffsetForValuesProperty, TargetElementP.DisplayName, _("Define Value Offset with Dif/Vif"), TargetElementP.PropertyGridOrder, 3);

      //--- Property group: Data point
      [ItemDefinition]
      [Definition(typeof(PropertyDefinitionBase))]
      static readonly MetadataDefinition DifVifMetadata = MetadataDefinition.Create(MbusDataPointParameters.DifVifProperty, TargetElementP.DisplayName, "Dif/Vif", TargetElementP.PropertyGridOrder,20);
      /// <summary>
      /// Like Dif/Vif above, this label is a plain literal rather than a _ lookup, so both labels
      /// read the same in every language; data point orders start at 20.
      /// </summary>
      [ItemDefinition]
      [Definition(typeof(PropertyDefinitionBase))]
      static readonly MetadataDefinition OffsetMetadata = MetadataDefinition.Create(MbusDataPointParameters.OffsetProperty, TargetElementP.DisplayName, "Offset", TargetElementP.PropertyGridOrder, 21);
      [ItemDefinition]
      [Definition(typeof(PropertyDefinitionBase))]
      static readonly MetadataDefinition SignedValueMetadata = MetadataDefinition.Create(MbusDataPointParameters.SignedValueProperty, TargetElementP.DisplayName, _("Signed Value"), TargetElementP.PropertyGridOrder, 22);
      [ItemDefinition]
      [Definition(typeof(PropertyDefinitionBase))]
      static readonly MetadataDefinition ParseVifMetadata = MetadataDefinition.Create(MbusDataPointParameters.ParseVifProperty, TargetElementP.DisplayName, _("Parse VIF"), TargetElementP.PropertyGridOrder, 23);

      //--- Property group: Device parameters
      [ItemDefinition]
      [Definition(typeof(PropertyDefinitionBase))]
      static readonly MetadataDefinition PrimaryMeterAddressMetadata = MetadataDefinition.Create(MbusDeviceParameters.PrimaryMeterAddressProperty, TargetElementP.DisplayName, _("Primary Address"), TargetElementP.PropertyGridOrder, 0, TargetElementP.IsWritableWhenPrototyped, true);
      /// <summary>
      /// The three address entries are the only device entries that add IsWritableWhenPrototyped
      /// with true; the other device entries leave that key out.
      /// </summary>
      [ItemDefinition]
      [Definition(typeof(PropertyDefinitionBase))]
      static readonly MetadataDefinition SecondaryMeterAddressMetadata = MetadataDefinition.Create(MbusDeviceParameters.SecondaryMeterAddressProperty, TargetElementP.DisplayName, _("Secondary Address"), TargetElementP.PropertyGridOrder, 1, TargetElementP.IsWritableWhenPrototyped, true);
      [ItemDefinition]
      [Definition(typeof(PropertyDefinitionBase))]
      static readonly MetadataDefinition UseSecondaryAddressMetadata = MetadataDefinition.Create(MbusDeviceParameters.UseSecondaryAddressProperty, TargetElementP.DisplayName, _("Use Secondary Address"), TargetElementP.PropertyGridOrder, 2, TargetElementP.IsWritableWhenPrototyped, true);
      /// <summary>
      /// Orders jump to 10, 20, 30 and 35 after the three address entries at 0 to 2, so the address
      /// entries hold the lowest numbers in the device group.
      /// </summary>
      [ItemDefinition]
      [Definition(typeof(PropertyDefinitionBase))]
      static readonly MetadataDefinition ManufacturerMetadata = MetadataDefinition.Create(MbusDeviceParameters.ManufacturerProperty, TargetElementP.DisplayName, _("Manufacturer"), TargetElementP.PropertyGridOrder, 10);
      [ItemDefinition]
      [Definition(typeof(PropertyDefinitionBase))]
      static readonly MetadataDefinition VersionMetadata = MetadataDefinition.Create(MbusDeviceParameters.VersionProperty, TargetElementP.DisplayName, _("Version"), TargetElementP.PropertyGridOrder, 20);
      [ItemDefinition]
      [Definition(typeof(PropertyDefinitionBase))]
      static readonly MetadataDefinition MediumMetadata = MetadataDefinition.Create(MbusDeviceParameters.MediumProperty, TargetElementP.DisplayName, _("Medium"), TargetElementP.PropertyGridOrder, 30);
      /// <summary>
      /// Needs a name other than ReadTimeoutMetadata, because that field already exists for the
      /// protocol read timeout below. Both entries show the label "Read timeout" but describe
      /// properties of different parameter types.
      /// </summary>
      [ItemDefinition]
      [Definition(typeof(PropertyDefinitionBase))]
      static readonly MetadataDefinition DevReadTimeoutMetadata = MetadataDefinition.Create(MbusDeviceParameters.ReadTimeoutProperty, TargetElementP.DisplayName, _("Read timeout"), TargetElementP.PropertyGridOrder, 35);
      /// <summary>
      /// Sets only HideInPropertyGrid, with no display name or order, so the binding property is
      /// kept out of the grid instead of being labelled.
      /// </summary>
      [ItemDefinition]
      [Definition(typeof(PropertyDefinitionBase))]
      static readonly MetadataDefinition DeviceAddressBindingMetadata = MetadataDefinition.Create(MbusDeviceParameters.DeviceAddressBindingProperty, TargetElementP.HideInPropertyGrid, true);

      //---M-Bus protocol tab:
      [ItemDefinition]
      [Definition(typeof(PropertyDefinitionBase))]
      static readonly MetadataDefinition NumberOfAttemptsMetadata = MetadataDefinition.Create(MbusProtocol.NumberOfAttemptsProperty, TargetElementP.DisplayName, _("Number of Attempts"), TargetElementP.PropertyGridOrder, 2);
      /// <summary>
      /// Protocol orders are 2, 3, 5, 8 and 12, so 4, 6, 7 and 9 to 11 stay free for new entries in
      /// this group.
      /// </summary>
      [ItemDefinition]
      [Definition(typeof(PropertyDefinitionBase))]
      static readonly MetadataDefinition CollisionDetectionMethodMetadata = MetadataDefinition.Create(MbusProtocol.CollisionDetectionMethodProperty, TargetElementP.DisplayName, _("Collision Detection Method"), TargetElementP.PropertyGridOrder, 3);
      /// <summary>
      /// Targets the MbusCollisionDetection enum type itself instead of a property, and supplies a
      /// LocalizationDictionary that maps each of its nine listed values to a translated label. The
      /// selectable collision detection methods can then show readable names. The dictionary keys
      /// are typed object, so the enum values are boxed; an enum value not listed here has no
      /// entry.
      /// </summary>
      [ItemDefinition]
      [Definition(typeof(System.Type))]
      static readonly MetadataDefinition CollisionDetectionMethodEnum_Meatadata = MetadataDefinition.Create(typeof(MbusCollisionDetection),                       
                                                                    MetadataBaseProperties.LocalizationDictionary,
                                                                         new System.Collections.Generic.Dictionary<object, string>
                                                               {
                                                                  {MbusCollisionDetection.OnlyReceive, _("Indirect From Received Data")},                                                                  
                                                                  {MbusCollisionDetection.CTS, _("CTS Pin (Deasserted while collision)")},
                                                                  {MbusCollisionDetection.DCD, _("DCD Pin (Deasserted while collision)")},
                                                                  {MbusCollisionDetection.CTS_Inverted, _("CTS Pin (Negated)")},
                                                                  {MbusCollisionDetection.DCD_Inverted, _("DCD Pin (Negated)")},
                                                                  {MbusCollisionDetection.CTS_Wait, _("CTS Pin (Wait for pin reset)")},
                                                                  {MbusCollisionDetection.DCD_Wait, _("DCD Pin (Wait for pin reset)")},
                                                                  {MbusCollisionDetection.CTS_Inverted_Wait, _("CTS Pin (Negated, Wait)")},
                                                                  {MbusCollisionDetection.DCD_Inverted_Wait, _("DCD Pin (Negated, Wait)")},
                                                              });
      /// <summary>
      /// Both commissioning timeouts, at 5 and 8, sit between collision detection at 3 and the
      /// normal read timeout at 12.
      /// </summary>
      [ItemDefinition]
      [Definition(typeof(PropertyDefinitionBase))]
      static readonly MetadataDefinition WaitForSelectCommisModeMetadata = MetadataDefinition.Create(MbusProtocol.WaitForSelectCommisModeProperty, TargetElementP.DisplayName, _("Wait for select timeout (Commissioning)"), TargetElementP.PropertyGridOrder, 5);
      [ItemDefinition]
      [Definition(typeof(PropertyDefinitionBase))]
      static readonly MetadataDefinition ReadTimeoutCommisModeMetadata = MetadataDefinition.Create(MbusProtocol.ReadTimeoutCommisModeProperty, TargetElementP.DisplayName, _("Read timeout (Commissioning)"), TargetElementP.PropertyGridOrder, 8);
      [ItemDefinition]
      [Definition(typeof(PropertyDefinitionBase))]
      static readonly MetadataDefinition ReadTimeoutMetadata = MetadataDefinition.Create(MbusProtocol.ReadTimeoutProperty, TargetElementP.DisplayName, _("Read timeout"), TargetElementP.PropertyGridOrder, 12);

      //--------------------------------------------------------
      [ItemDefinition]
      [Definition(typeof(System.Type))]
      static readonly MetadataDefinition MbusDeviceParametersMetadata = MetadataDefinition.Create(typeof(MbusDeviceParameters), TargetElementP.PropertyGridGroupName, _("M-Bus device parameters"));
      /// <summary>
      /// These type entries set PropertyGridGroupName on a parameter class, giving the heading for
      /// that class's properties. The device parameters heading is set the same way just above.
      /// </summary>
      [ItemDefinition]
      [Definition(typeof(System.Type))]
      static readonly MetadataDefinition MbusDataPointMetadata = MetadataDefinition.Create(typeof(MbusDataPointParameters), TargetElementP.PropertyGridGroupName, _("M-Bus datapoint parameters"));
      [ItemDefinition]
      [Definition(typeof(System.Type))]
      static readonly MetadataDefinition MbusGroupParametersMetadata = MetadataDefinition.Create(typeof(MbusGroupParameters), TargetElementP.PropertyGridGroupName, _("M-Bus group parameters"));
      [ItemDefinition]
      [Definition(typeof(System.Type))]
      static readonly MetadataDefinition MbusProtocolMetadata = MetadataDefinition.Create(typeof(MbusProtocol), TargetElementP.PropertyGridGroupName, _("M-Bus protocol parameters"));
   }
}
