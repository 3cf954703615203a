/*
 * Builds the "CAN Server" property-grid entries for a variable and stores their values in the
 * variable's metadata. Per-server properties are created on first request and cached by name: an
 * inclusion flag and an assigned device. Two fixed properties hold the variable order and kind.
 * The inclusion list and the assigned-device list are parallel arrays kept index-aligned. Adding a
 * server appends an empty device slot, removing one drops the slot at the same index, and the
 * device property reads and writes by that index. The second class sets display names, grid order
 * and the group path for these properties.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.View
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  using RALROVO.ApplicationModel;
  using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
  using RALROVO.ApplicationModel.Infrastructure.Document;
  using RALROVO.Core.Extensions;
  using RALROVO.Core.Gettext;
  using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
  using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
  using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
  using RALROVO.SharkPLC.ImageParser;
  using RALROVO.SharkPLC.ExecutableImage.Can.Communications.Drivers.Server;
  using RALROVO.SharkPLC.ExecutableImage.Can;
  using RALROVO.SharkPLC.IDE.Definitions.Modbus;
  using Metadata = RALROVO.SharkPLC.IDE.Definitions.LibraryModel.Metadata;
  using MetadataProperties = RALROVO.SharkPLC.IDE.Definitions.MetadataProperties;

  public static class PropertyGridRulesCanProperties
  {
    /// <summary>
    /// Cache of per-server property definitions keyed by full property name, shared by every
    /// variable; entries are only added, never removed, in this class.
    /// </summary>
    static readonly Dictionary<string, PropertyDefinitionBase> m_Dictionary = new Dictionary<string, PropertyDefinitionBase>();

    #region IncludePlcInCanServer

    public static PropertyDefinitionBase GetCanServerInclusion(ItemReference iref)
    {
      // The server's ItemId is appended so each server gets its own property, e.g. a server whose
      // ItemId prints as 7 gives "IncludePlcInCanServer.Temporary7".
      string name = "IncludePlcInCanServer.Temporary" + iref.ItemId.ToString();
      PropertyDefinitionBase prop;

      // The first request builds the definition, and later requests for the same server return
      // that same instance.
      if (!m_Dictionary.TryGetValue(name, out prop))
      {
        m_Dictionary[name] = prop = new TemporaryPropertyDefinition<bool, VariableModel>(name,
          delegate(VariableModel x)
          {
            // returns the value of the local property
            Metadata md = x.GetRef().GetMetadata();
            // A variable with no metadata reads as not included in any server.
            if (md == null) return false;
            ItemReference[] rgclientcans = md.Get<ItemReference[]>(MetadataPropertiesCan.IncludePlcInCanServer);
            // Inclusion means the server reference is found in the stored array, by the equality
            // Array.IndexOf uses.
            return Array.IndexOf(rgclientcans, iref) > -1;
          },
          delegate(VariableModel x, bool value)
          {
            // Activates or deactivates the plc being in a certain CAN server
            Metadata md = x.GetRef().GetMetadataWritable();
            ItemReference[] rgclientcans = md.Get<ItemReference[]>(MetadataPropertiesCan.IncludePlcInCanServer);
            int idx = Array.IndexOf(rgclientcans, iref);

            // The arrays change only when the state changes, so setting true when already included
            // or false when absent leaves them as they are, though the change notification below
            // still fires.
            if (value && idx == -1)
            {
              // Add a new client can
              rgclientcans = rgclientcans.Concat(new ItemReference[] { iref }).ToArray();
              md.Set(MetadataPropertiesCan.IncludePlcInCanServer, rgclientcans);
              // Add a new entry in the device array
              ItemReference[] rgcandevices = md.Get<ItemReference[]>(MetadataPropertiesCan.CanAssignedDevice);
              // An empty reference is appended so the device array stays aligned with the server
              // array, e.g. servers [A,B] with devices [d1,d2] become [A,B,C] with [d1,d2,empty].
              rgcandevices = rgcandevices.Concat(new ItemReference[] { new ItemReference() }).ToArray();
              md.Set(MetadataPropertiesCan.CanAssignedDevice, rgcandevices);
            }
            else if (!value && idx > -1)
            {
              // Remove the client can
              rgclientcans = rgclientcans.Except(new ItemReference[] { iref }).ToArray();
              md.Set(MetadataPropertiesCan.IncludePlcInCanServer, rgclientcans);
              // Remove the device property from the array
              ItemReference[] rgcandevices = md.Get<ItemReference[]>(MetadataPropertiesCan.CanAssignedDevice);
              // idx was taken before the server was removed, so it still points at that server's
              // device slot, e.g. removing B from [A,B,C] with [d1,d2,d3] leaves [A,C] with
              // [d1,d3].
              rgcandevices = rgcandevices.Where((val, i) => idx != i).ToArray();
              md.Set(MetadataPropertiesCan.CanAssignedDevice, rgcandevices);
            }
            // The notification uses the per-server name, so only this server's row is affected.
            x.RaisePropertyChanged(name);
          }, iref);
      }

      return prop;
    }

    #endregion

    #region CanAssignedDevice

    public static PropertyDefinitionBase GetCanAssignedDevice(ItemReference iref)
    {
      string name = "CanAssignedDevice.Temporary" + iref.ItemId.ToString();
      PropertyDefinitionBase prop;

      if (!m_Dictionary.TryGetValue(name, out prop))
      {
        m_Dictionary[name] = prop = new TemporaryPropertyDefinition<ItemReference, VariableModel>(name,
          delegate(VariableModel x)
          {
            // returns the value of the local property
            Metadata md = x.GetRef().GetMetadata();
            // With no metadata there is no assigned device to show.
            if (md == null) return null;
            ItemReference[] rgclientcans = md.Get<ItemReference[]>(MetadataPropertiesCan.IncludePlcInCanServer);
            int idx = Array.IndexOf(rgclientcans, iref);
            if (idx > -1)
            {
              ItemReference[] rgcandevices = md.Get<ItemReference[]>(MetadataPropertiesCan.CanAssignedDevice);
              // The bounds check returns null instead of throwing if the device array is shorter
              // than the server array.
              if (idx < rgcandevices.Length)
                return rgcandevices[idx];
            }

            return null;
          },
          delegate(VariableModel x, ItemReference value)
          {
            // Sets the reference value to a metadata record
            Metadata md = x.GetRef().GetMetadataWritable();
            ItemReference[] rgclientcans = md.Get<ItemReference[]>(MetadataPropertiesCan.IncludePlcInCanServer);
            int idx = Array.IndexOf(rgclientcans, iref);
            // A device is stored only for a server the variable is included in; for any other
            // server the value is ignored.
            if (idx > -1)
            {
              ItemReference[] rgcandevices = md.Get<ItemReference[]>(MetadataPropertiesCan.CanAssignedDevice);
              // The element is written into the array instance returned by Get at the server's
              // index.
              if (idx < rgcandevices.Length)
                rgcandevices[idx] = value;
            }
          }, iref);
      }

      return prop;
    }

    #endregion

    /// <summary>
    /// Variable order is a single property shared by all servers; a variable without metadata reads
    /// as 0.
    /// </summary>
    public static readonly PropertyDefinitionBase<byte> CanVariableOrder = new TemporaryPropertyDefinition<byte, VariableModel>("CanVariableOrder.Temporary",
          delegate(VariableModel x)
          {
            // returns the value of the local property
            Metadata md = x.GetRef().GetMetadata();
            if (md == null) return 0;
            return md.Get<byte>(MetadataPropertiesCan.CanVariableOrder);
          },
          delegate(VariableModel x, byte value)
          {
            // sets the value of the local property
            Metadata md = x.GetRef().GetMetadataWritable();
            md.Set(MetadataPropertiesCan.CanVariableOrder, value);
            // The change is announced under this property's own name.
            x.RaisePropertyChanged(CanVariableOrder.Name);
          });

    public static readonly PropertyDefinitionBase<FenteVoCanVariableAddress.VariableKind> CanVariableKind = new TemporaryPropertyDefinition<FenteVoCanVariableAddress.VariableKind, VariableModel>("CanVariableKind.Temporary",
          delegate(VariableModel x)
          {
            // returns the value of the local property
            Metadata md = x.GetRef().GetMetadata();
            // A data variable is shown as the kind when the variable has no metadata.
            if (md == null) return FenteVoCanVariableAddress.VariableKind.Data;
            return md.Get<FenteVoCanVariableAddress.VariableKind>(MetadataPropertiesCan.CanVariableKind);
          },
          delegate(VariableModel x, FenteVoCanVariableAddress.VariableKind value)
          {
            // sets the value of the local property
            Metadata md = x.GetRef().GetMetadataWritable();
            md.Set(MetadataPropertiesCan.CanVariableKind, value);
            x.RaisePropertyChanged(CanVariableKind.Name);
          });
  }

  /// <summary>
  /// Registers display metadata for the CAN properties above, all placed under one grid group.
  /// </summary>
  public static class PropertyGridRulesBacnetPropertiesMetadata
  {
    /// <summary>
    /// Group path shared by all four definitions so they appear together under "CAN Server".
    /// </summary>
    static readonly PropertyPath CanPropertyPath = new PropertyPath() { "CAN Server" };

    [ItemDefinitionAttribute]
    [DefinitionAttribute(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition m_IncludePlcInCanServerTempMetadata = MetadataDefinition.Create("IncludePlcInCanServer.Temporary",
          // Set the Metadata and Order name
          MetadataProperties.DisplayNameGenerator, new Func<object, string>((object prop) =>
          {
            // The label is built from the ItemReference held in the property's Metadata, e.g. a
            // reference named X gives the translated "Include in " followed by X.
            ItemReference server = (ItemReference)((PropertyDefinitionBase)prop).Metadata;
            string servername = server.Element.GetName();
            return GT._("Include in ") + servername;
          }),
          MetadataProperties.PropertyGridOrder, 0,
          MetadataProperties.PropertyGridGroupPath, CanPropertyPath);

    [ItemDefinitionAttribute]
    [DefinitionAttribute(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition m_CanAssignedDeviceTempMetadata = MetadataDefinition.Create("CanAssignedDevice.Temporary",
          // Set the Metadata and Order name
          MetadataProperties.DisplayNameGenerator, new Func<object, string>((object prop) =>
          {
            // The label is built the same way from the property's Metadata reference, prefixed
            // with the translated "Device for "; no grid order is set for this entry.
            ItemReference device = (ItemReference)((PropertyDefinitionBase)prop).Metadata;
            string devicename = device.Element.GetName();
            return GT._("Device for ") + devicename;
          }),
          MetadataProperties.PropertyGridGroupPath, CanPropertyPath);

    [ItemDefinitionAttribute]
    [DefinitionAttribute(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition m_CanVariableOrderMetadata = MetadataDefinition.Create(PropertyGridRulesCanProperties.CanVariableOrder,
          // Set the Metadata and Order name
          MetadataProperties.DisplayName, GT._("Variable Order"),
          MetadataProperties.PropertyGridOrder, 15,
          MetadataProperties.PropertyGridGroupPath, CanPropertyPath
          );

    [ItemDefinitionAttribute]
    [DefinitionAttribute(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition m_CanVariableKindMetadata = MetadataDefinition.Create(PropertyGridRulesCanProperties.CanVariableKind,
          // Set the Metadata and Order name
          MetadataProperties.DisplayName, GT._("Variable Kind"),
          MetadataProperties.PropertyGridOrder, 14,
          MetadataProperties.PropertyGridGroupPath, CanPropertyPath
          );
  }
}
