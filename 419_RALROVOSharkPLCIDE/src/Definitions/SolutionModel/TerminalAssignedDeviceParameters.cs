/*
 * Defines the parameter and property model for a device assigned to a terminal channel.
 * TerminalAssignedDeviceParameters is an abstract base that MEF exports together with its
 * subclasses, and each subclass builds new instances of itself through Create;
 * DummyTerminalAssignedDeviceParameters is the minimal concrete case.
 * TerminalAssignedDeviceProperties declares five properties for items of kind
 * "terminalAssignedDevice". Two of them fill themselves by reading the parent terminal channel's
 * protocols and passing them to DevicePrototypeFactory.Current, so they depend on the device
 * already having a parent. TerminalAssignedDevicePropertiesMetadata then attaches property-grid
 * metadata to each of the five.
 */
using System.ComponentModel.Composition;


using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    // NOTE This is a "TerminalAssignedDeviceParams" family of the classes
    [InheritedExport(typeof(TerminalAssignedDeviceParameters))]
    public abstract class TerminalAssignedDeviceParameters : Parameters
    {
        /// <summary>
        /// Creates specific instance of TerminalAssignedDeviceParameters's descendant.
        /// NOTE This is the factory method
        /// </summary>
        public abstract TerminalAssignedDeviceParameters Create();

        /// <summary>
        /// Set exactly once by whichever constructor runs; the private setter keeps it fixed
        /// afterwards.
        /// </summary>
        public string TypeId { get; private set; }

        /// <summary>
        /// Subclasses that chain to this constructor, DummyTerminalAssignedDeviceParameters among
        /// them, all share the type id "TerminalAssignedDeviceParameters", so TypeId cannot tell
        /// them apart.
        /// </summary>
        public TerminalAssignedDeviceParameters()
        {
            TypeId = "TerminalAssignedDeviceParameters";
        }

        /// <summary>
        /// Lets a subclass supply its own type id; the value is stored exactly as given, with no
        /// check for null or duplicates.
        /// </summary>
        public TerminalAssignedDeviceParameters(string typeId)
        {
            TypeId = typeId;
        }
    }

    /// <summary>
    /// Keeps the default TypeId and adds no state of its own; Create returns a new instance on each
    /// call.
    /// </summary>
    public class DummyTerminalAssignedDeviceParameters : TerminalAssignedDeviceParameters
    {
        public override TerminalAssignedDeviceParameters Create()
        {
            return new DummyTerminalAssignedDeviceParameters();
        }
    }

    #region  TerminalAssignedDeviceProperties

    /// <summary>
    /// Each field registers one property under the "terminalAssignedDevice" definition; all five
    /// carry the same flags (item, persistent, cloned, CatProtectedOverride) and a null default.
    /// </summary>
    public static class TerminalAssignedDeviceProperties
    {
        /// <summary>
        /// Has no initializer, so the connection name stays null until something assigns it.
        /// </summary>
        [ItemDefinition, Definition("terminalAssignedDevice")]
        public static readonly PropertyDefinitionBase<string> ConnectionNameProperty =
                                                                          PropertyDefinitions.DefineSimple<string>(
                                                                              "TerminalAssignedController.ConnectionName" /* owner type plus property name */,
                                                                              defaultValue: null,
                                                                              initializer: null,
                                                                              flags: PropertyFlags.ItemProperty | PropertyFlags.PersistentProperty | PropertyFlags.ClonedProperty | PropertyFlags.CatProtectedOverride
                                                                                  );

        /// <summary>
        /// Holds an ItemReference and has no initializer, so a newly created device refers to
        /// nothing until a reference is assigned.
        /// </summary>
        [ItemDefinition, Definition("terminalAssignedDevice")]
        public static readonly PropertyDefinitionBase<ItemReference> DeviceReference =
                                                                          PropertyDefinitions.DefineSimple<ItemReference>(
                                                                              "TerminalAssignedController.DeviceReference" /* owner type plus property name */,
                                                                              defaultValue: null,
                                                                              initializer: null,
                                                                              flags: PropertyFlags.ItemProperty | PropertyFlags.PersistentProperty | PropertyFlags.ClonedProperty | PropertyFlags.CatProtectedOverride
                                                                                  );


        // ReSharper disable once SuspiciousTypeConversion.Global
        [ItemDefinition, Definition("terminalAssignedDevice")]
        public static readonly PropertyDefinitionBase<DeviceParameters> LinkProtocolParameters =
                                                                          PropertyDefinitions.DefineSimple<DeviceParameters>(
                                                                              "TerminalAssignedController.LinkProtocolParameters" /* owner type plus property name */,
                                                                              defaultValue: null,
                                                                              initializer: x =>
                                                                              {
                                                                                  // The initializer runs against whatever target it is
                                                                                  // given; only items of kind "terminalAssignedDevice"
                                                                                  // get a computed value, and every other target falls
                                                                                  // through to null.
                                                                                  if (x.IsItem("terminalAssignedDevice"))
                                                                                  {
                                                                                      // Direct cast: any target that passes
                                                                                      // IsItem("terminalAssignedDevice") is taken to be an
                                                                                      // Item.
                                                                                      var item = (ApplicationModel.Infrastructure.Document.Item)x;
                                                                                      // A device not yet placed under a channel has no
                                                                                      // parent to read protocols from, so it also gets
                                                                                      // null.
                                                                                      if (item.Parent != null)
                                                                                      {
                                                                                          // The "as" cast yields null when the parent is not a
                                                                                          // TreeModel, and that null is then passed on to
                                                                                          // LinkProtocol.Get.
                                                                                          var parentTreeModel = item.Parent as ApplicationModel.Data.TreeModel;
                                                                                          // Reads the enclosing channel's link protocol, which
                                                                                          // TerminalChannelProperties.LinkProtocol derives
                                                                                          // from that channel's communication protocol.
                                                                                          var terminalItem = TerminalChannelProperties.LinkProtocol.Get(parentTreeModel);
                                                                                          // Passes that protocol to
                                                                                          // DevicePrototypeFactory.Current.GetNewDeviceParams
                                                                                          // and returns the result, so the initial value
                                                                                          // follows whatever link protocol the channel holds
                                                                                          // when this initializer runs.
                                                                                          return DevicePrototypeFactory.Current.GetNewDeviceParams(terminalItem);
                                                                                      }
                                                                                  }
                                                                                  // Null here covers both a target that is not a
                                                                                  // device and a device without a parent.
                                                                                  return null;
                                                                              },
                                                                              flags: PropertyFlags.ItemProperty | PropertyFlags.PersistentProperty | PropertyFlags.ClonedProperty | PropertyFlags.CatProtectedOverride
                                                                                  );

        [ItemDefinition, Definition("terminalAssignedDevice")]
        public static readonly PropertyDefinitionBase<DeviceParameters> CommunicationProtocolParameters =
                                                                  PropertyDefinitions.DefineSimple<DeviceParameters>(
                                                                      "TerminalAssignedController.CommunicationProtocolParameters" /* owner type plus property name */,
                                                                      defaultValue: null,
                                                                      initializer: x =>
                                                                      {
                                                                          // Same flow as LinkProtocolParameters, but reads the
                                                                          // channel's communication protocol instead of its
                                                                          // link protocol.
                                                                          if (x.IsItem("terminalAssignedDevice"))
                                                                          {
                                                                              var item = (ApplicationModel.Infrastructure.Document.Item)x;
                                                                              if (item.Parent != null)
                                                                              {
                                                                                  var parentTreeModel = item.Parent as ApplicationModel.Data.TreeModel;
                                                                                  // For example, a channel whose CommunicationProtocol
                                                                                  // is the first registered protocol of kind
                                                                                  // "terminalChannel" hands that protocol to
                                                                                  // GetNewDeviceParams, and the result becomes this
                                                                                  // device's initial value.
                                                                                  var terminalItem = TerminalChannelProperties.CommunicationProtocol.Get(parentTreeModel);
                                                                                  return DevicePrototypeFactory.Current.GetNewDeviceParams(terminalItem);
                                                                              }
                                                                          }
                                                                          return null;
                                                                      },
                                                                      flags: PropertyFlags.ItemProperty | PropertyFlags.PersistentProperty | PropertyFlags.ClonedProperty | PropertyFlags.CatProtectedOverride
                                                                          );

        /// <summary>
        /// Holds an instance of a TerminalAssignedDeviceParameters subclass; with no initializer it
        /// stays null until one is assigned.
        /// </summary>
        [ItemDefinition, Definition("terminalAssignedDevice")]
        public static readonly PropertyDefinitionBase<TerminalAssignedDeviceParameters> TerminalAssignedDeviceParameters =
                                                                          PropertyDefinitions.DefineSimple<TerminalAssignedDeviceParameters>(
                                                                              "TerminalAssignedDevice.TerminalAssignedDeviceParameters" /* owner type plus property name */,
                                                                              defaultValue: null,
                                                                              initializer: null,
                                                                              flags: PropertyFlags.ItemProperty | PropertyFlags.PersistentProperty | PropertyFlags.ClonedProperty | PropertyFlags.CatProtectedOverride
                                                                                  );

    }

    #endregion

    #region TerminalAssignedDevicePropertiesMetadata

    /// <summary>
    /// Attaches property-grid metadata to the five device properties; four of them set
    /// HideInPropertyGrid, which leaves ConnectionNameProperty as the only one without it.
    /// </summary>
    public static class TerminalAssignedDevicePropertiesMetadata
    {

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_ConnectionNameMetadata =
            MetadataDefinition.Create(
                TerminalAssignedDeviceProperties.ConnectionNameProperty,
                MetadataProperties.DisplayName, GT._("Connection Name")
                    );

        /// <summary>
        /// Sets both HideInPropertyGrid and SkipInPropertyGrid for the device reference, and gives
        /// it no display name.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_DeviceReferenceMetadata =
            MetadataDefinition.Create(
                TerminalAssignedDeviceProperties.DeviceReference,
                MetadataProperties.HideInPropertyGrid, true,
                MetadataProperties.SkipInPropertyGrid, true
                    );

        /// <summary>
        /// Hidden, yet still given a display name, hint and order, with IsWritableWhenPrototyped
        /// true and DontExportProperty false set explicitly; its PropertyGridOrder of 1 equals that
        /// of the communication-protocol entry below.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_LinkProtocolParametersMetadata =
            MetadataDefinition.Create(
                TerminalAssignedDeviceProperties.LinkProtocolParameters,
                MetadataProperties.HideInPropertyGrid, true,
                MetadataProperties.DisplayName, GT._("Link Protocol Parameters"),
                MetadataProperties.Hint, GT._("Terminal Assigned Device Link Protocol Parameters"),
                MetadataProperties.PropertyGridOrder, 1,
                MetadataProperties.IsWritableWhenPrototyped, true,
                MetadataProperties.DontExportProperty, false
                    );

        /// <summary>
        /// Matches the link-protocol entry field for field and differs only in target property,
        /// display name and hint.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_CommunicationProtocolParametersMetadata =
            MetadataDefinition.Create(
                TerminalAssignedDeviceProperties.CommunicationProtocolParameters,
                MetadataProperties.HideInPropertyGrid, true,
                MetadataProperties.DisplayName, GT._("Communication Protocol Parameters"),
                MetadataProperties.Hint, GT._("Terminal Assigned Device Communication Protocol Parameters"),
                MetadataProperties.PropertyGridOrder, 1,
                MetadataProperties.IsWritableWhenPrototyped, true,
                MetadataProperties.DontExportProperty, false
                    );

        /// <summary>
        /// Hidden, with PropertyGridGroupOrder -1, which is the only group order set in this class.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_TerminalAssignedDeviceParametersMetadata =
            MetadataDefinition.Create(
                TerminalAssignedDeviceProperties.TerminalAssignedDeviceParameters,
                MetadataProperties.HideInPropertyGrid, true,
                MetadataProperties.PropertyGridGroupOrder, -1
                    );

    }

    #endregion

}
