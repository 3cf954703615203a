/*
 * Builds the communication and data tree of a PLC as items: server channels and server devices,
 * channels, devices (plain or deep-copied from the device prototype library), groups and data
 * points. Each Add method runs the same steps: create the item through the context factory, rename
 * it so it does not clash with its future siblings, set its properties, attach it to its parent,
 * then call the optional customAction. All item changes run on the UI synchronization context
 * through GlobalContext.UIContext, and results leave the lambdas through captured locals. Parent
 * items are validated first with the Check methods or the parent manager's checks. The later
 * setters change variable generation, .NET driver support and mapping on items that already exist.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;

using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using TransformParameters = RALROVO.SharkPLC.IDE.Definitions.SolutionModel.TransformParameters;
using Task = System.Threading.Tasks.Task;

namespace RALROVO.SharkPLC.IDE.Api
{
  public class Communication : SolutionManagerService
  {
    /// <summary>
    /// Passes the owning SolutionManager to the base class; it is used below as m_ParentManager for
    /// the context check, the PLC and project checks, and the item factory.
    /// </summary>
    internal Communication(SolutionManager parentManager)
      : base(parentManager)
    {
    }

    #region Check methods

    /// <summary>
    /// Each Check method tests the item's kind string with IsItem and throws ArgumentException on a
    /// mismatch, before any UI work is queued.
    /// </summary>
    public void CheckServerChannel(Item serverChannel)
    {
      if (!serverChannel.IsItem("hw.server.channel"))
      {
        throw new ArgumentException("Invalid server channel");
      }
    }

    public void CheckServerDevice(Item serverDevice)
    {
      if (!serverDevice.IsItem("hw.server.device"))
      {
        throw new ArgumentException("Invalid server device");
      }
    }

    public void CheckChannel(Item channel)
    {
      if (!channel.IsItem("channel"))
      {
        throw new ArgumentException("Invalid channel");
      }
    }

    public void CheckDevice(Item device)
    {
      if (!device.IsItem("device"))
      {
        throw new ArgumentException("Invalid device");
      }
    }

    public void CheckGroup(Item group)
    {
      if (!group.IsItem("group"))
      {
        throw new ArgumentException("Invalid group");
      }
    }

    public void CheckDataPoint(Item dataPoint)
    {
      if (!dataPoint.IsItem("datapoint"))
      {
        throw new ArgumentException("Invalid data point");
      }
    }

    #endregion

    #region Add methods for creating communication layer

    /// <summary>
    /// The returned item may carry a different name than channelName, because the name is adjusted
    /// against the PLC's existing children.
    /// </summary>
    public Item AddServerChannel(Item plc, String channelName, Protocol communicationProtocol, Protocol linkProtocol, Action<Item> customAction)
    {
      m_ParentManager.CheckContext();
      m_ParentManager.CheckPlc(plc);

      Item serverChannelItem = null;
      String nonCollidingName = null;

      // Send runs the lambda synchronously on the UI context, so serverChannelItem is assigned
      // before the return below reads it.
      GlobalContext.UIContext.Send(state =>
      {
        serverChannelItem = m_ParentManager.Context.Factory.Create("hw.server.channel", ItemProperties.NameProperty, channelName) as Item;
        // The name is worked out before the item is added to the PLC, so it is compared only with
        // the existing siblings and never with the new item itself.
        nonCollidingName = SolutionRules.DetermineNonCollidingNewName(serverChannelItem, plc, channelName);
        serverChannelItem.SetName(nonCollidingName);

        serverChannelItem.Set(ChannelProperties.CommunicationProtocol, communicationProtocol);
        var commProt = serverChannelItem.Get(ChannelProperties.LinkProtocol);

        serverChannelItem.Set(ChannelProperties.LinkProtocol, linkProtocol);
        var linkProt = serverChannelItem.Get(ChannelProperties.LinkProtocol);

        // The channel is attached only after its name and both protocols are set.
        plc.Children.Add(serverChannelItem);

        if (customAction != null)
        {
          // customAction runs on the UI context after the item is attached, so it can inspect or
          // extend the item in place.
          customAction(serverChannelItem);
        }
      }, null);

      return serverChannelItem;
    }

    /// <summary>
    /// Same pattern as AddServerChannel, but the parent must be a server channel and the name is
    /// made unique among that channel's children.
    /// </summary>
    public Item AddServerDevice(String deviceName, Item serverChannel, Action<Item> customAction)
    {
      m_ParentManager.CheckContext();
      CheckServerChannel(serverChannel);

      Item serverDevice = null;
      GlobalContext.UIContext.Send(state =>
      {
        serverDevice = m_ParentManager.Context.Factory.Create("hw.server.device", ItemProperties.NameProperty, deviceName) as Item;
        String nonCollidingName = SolutionRules.DetermineNonCollidingNewName(serverDevice, serverChannel, deviceName);
        serverDevice.SetName(nonCollidingName);

        serverChannel.Children.Add(serverDevice);

        if (customAction != null)
        {
          customAction(serverDevice);
        }
      }, null);

      return serverDevice;
    }

    #endregion

    #region Add methods for creating data layer

    /// <summary>
    /// commErrorDp is the communication error index data point that the new channel may already
    /// contain. It is null when no device with role Attribute holds a matching data point.
    /// </summary>
    public Item AddChannel(Item plc, String channelName, Protocol communicationProtocol, Protocol linkProtocol, out Item commErrorDp, Action<Item> customAction)
    {
      m_ParentManager.CheckContext();
      m_ParentManager.CheckPlc(plc);
      Item channelItem = null;
      Item commErrorDpResult = null;

      String nonCollidingName = null;
      GlobalContext.UIContext.Send(state =>
      {
        // Unlike AddServerChannel, this creates a data-layer channel of kind "channel", which
        // AddDevice and the device library methods require as parent.
        channelItem = m_ParentManager.Context.Factory.Create("channel", ItemProperties.NameProperty, channelName) as Item;
        nonCollidingName = SolutionRules.DetermineNonCollidingNewName(channelItem, plc, channelName);
        channelItem.SetName(nonCollidingName);

        channelItem.Set(ChannelProperties.CommunicationProtocol, communicationProtocol);
        var commProt = channelItem.Get(ChannelProperties.LinkProtocol);

        channelItem.Set(ChannelProperties.LinkProtocol, linkProtocol);
        var linkProt = channelItem.Get(ChannelProperties.LinkProtocol);

        plc.Children.Add(channelItem);

        if (customAction != null)
        {
          customAction(channelItem);
        }
      }, null);

      // vyhledani index chyby komunikace
      if (nonCollidingName != null && channelItem != null)
      {
        // This second pass sees whatever children the new channel holds at this point, including
        // devices added by customAction.
        GlobalContext.UIContext.Send(state =>
        {
          // When several devices have the Attribute role, the last one visited decides the
          // result, and a later device with no match resets it to null.
          foreach (var device in channelItem.Children.OfType<Item>().Where(i => i.IsItem("device") && DeviceProperties.DeviceRoleProperty.Get(i) == DeviceRole.Attribute))
          {
            // Only the attribute data point with the Error role (the channel rules' "commerror")
            // is taken.
            commErrorDpResult = device.Children.OfType<Item>().Where(dp => DataPointProperties.RoleProperty.Get(dp) == DataPointRole.Attribute && DataPointProperties.AttributeRoleProperty.Get(dp) == DataPointAttributeRole.Error).FirstOrDefault();
          }
        }, null);
      }

      // The out parameter is filled from a local here because C# lambdas cannot capture out
      // parameters.
      commErrorDp = commErrorDpResult;
      return channelItem;
    }

    public Item AddDevice(String deviceName, Item channel, DeviceParameters deviceParameters, Action<Item> customAction)
    {
      m_ParentManager.CheckContext();
      CheckChannel(channel);

      Item device = null;
      GlobalContext.UIContext.Send(state =>
      {
        device = m_ParentManager.Context.Factory.Create("device", ItemProperties.NameProperty, deviceName) as Item;
        String nonCollidingName = SolutionRules.DetermineNonCollidingNewName(device, channel, deviceName);
        device.SetName(nonCollidingName);

        // The caller's DeviceParameters are stored as given; AddGroup and AddDataPoint later go
        // under this device.
        device.Set(DeviceProperties.DeviceParameters, deviceParameters);

        channel.Children.Add(device);

        if (customAction != null)
        {
          customAction(device);
        }
      }, null);

      return device;
    }

    /// <summary>
    /// Looks the prototype up by its id; AddDeviceFromLibrary below looks it up by name, and both
    /// share the private overload.
    /// </summary>
    public Item AddDeviceFromLibraryByPrototypeId(String deviceName, Item channel, String prototypeId, Action<Item> customAction)
    {
      return AddDeviceFromLibrary(deviceName, channel, prototypeId, true, customAction);
    }

    public Item AddDeviceFromLibrary(String deviceName, Item channel, String prototypeName, Action<Item> customAction)
    {
      return AddDeviceFromLibrary(deviceName, channel, prototypeName, false, customAction);
    }

    /// <summary>
    /// The flag chooses the lookup: true uses GetDeviceByPrototypeId, false uses GetDeviceByName.
    /// </summary>
    private Item AddDeviceFromLibrary(String deviceName, Item channel, String id, bool prototypeId, Action<Item> customAction)
    {
      m_ParentManager.CheckContext();
      CheckChannel(channel);

      Item result = null;
      GlobalContext.UIContext.Send(state =>
      {
        Item device;
        if (prototypeId) device = DevicePrototypeFactory.Current.GetDeviceByPrototypeId(id);
        else device = DevicePrototypeFactory.Current.GetDeviceByName(id);
        // If no prototype matches, nothing is added, customAction is not called, and null is
        // returned.
        if (device != null)
        {
          // A deep copy of the fully loaded prototype is attached, rather than the library's
          // prototype item itself.
          result = m_ParentManager.Context.Factory.DeepCopyItem(DevicePrototypeFactory.Current.ProceedWithFullLoadIfRequired(device));
          String nonCollidingName = SolutionRules.DetermineNonCollidingNewName(result, channel, deviceName);
          result.SetName(nonCollidingName);

          channel.Children.Add(result);

          if (customAction != null)
          {
            customAction(result);
          }
        }
      }, null);

      return result;
    }

    /// <summary>
    /// Creates a group under a device; updatePeriod is stored as the group's interval property.
    /// </summary>
    public Item AddGroup(String groupName, Item device, GroupTypeEnum groupType, GroupParameters groupParameters, TimeSpan updatePeriod, bool writeOnlyOnChanges, Action<Item> customAction)
    {
      m_ParentManager.CheckContext();
      CheckDevice(device);

      Item result = null;
      String newName = null;
      GlobalContext.UIContext.Send(state =>
      {
        result = m_ParentManager.Context.Factory.Create("group", ItemProperties.NameProperty, groupName) as Item;
        newName = SolutionRules.DetermineNonCollidingNewName(result, device, groupName);
        result.SetName(newName);

        result.Set(DataPointProperties.GroupTypeProperty, groupType);
        result.Set(DataPointProperties.GroupParameters, groupParameters);
        result.Set(DataPointProperties.IntervalDataPointProperty, updatePeriod);

        // writeOnlyOnChanges is written into the passed groupParameters object (the one just
        // stored on the group), so groupParameters must not be null.
        groupParameters.Set(GroupParameters.ChangesOnlyProperty, writeOnlyOnChanges);

        device.Children.Add(result);

        if (customAction != null)
        {
          customAction(result);
        }
      }, null);

      return result;
    }

    /// <summary>
    /// The data point becomes a child of the device, not of the group; it is linked to the group
    /// only through properties.
    /// </summary>
    public Item AddDataPoint(String dataPointName, Item group, Item device, DataPointParameters dataPointParameters,
      ElementaryType stType, IOBinaryParsingBaseParameters.VariableType driverVarType, String comment, Action<Item> customAction)
    {
      m_ParentManager.CheckContext();
      CheckDevice(device);
      // Only the kinds of group and device are checked here; nothing in this method ties the group
      // to the given device.
      CheckGroup(group);

      Item result = null;
      GlobalContext.UIContext.Send(state =>
      {
        result = m_ParentManager.Context.Factory.Create("datapoint", ItemProperties.NameProperty, dataPointName) as Item;
        // The name is made unique among the device's children, which is where the data point is
        // added.
        String newName = SolutionRules.DetermineNonCollidingNewName(result, device, dataPointName);
        result.SetName(newName);

        device.Children.Add(result);

        result.Set(DataPointProperties.DataPointParameters, dataPointParameters);
        // The elementary ST type is cast to a LibraryElement and stored as a library reference.
        result.Set(DataPointProperties.TypeProperty, LibraryElementReference.Create((LibraryElement)stType));
        result.Set(DataPointProperties.CommValueTypeProperty, driverVarType);

        // The group's current name and group type are copied onto the data point, and a weak key
        // to the group item is stored alongside them.
        result.Set(DataPointProperties.GroupProperty, group.GetName());
        result.Set(DataPointProperties.GroupTypeProperty, DataPointProperties.GroupTypeProperty.Get(group));
        DataPointProperties.GroupReferenceProperty.Set(result, DefferedExtensions.AsWeakKey<object>(group));


        result.Set(ItemProperties.NoteProperty, comment);

        if (customAction != null)
        {
          customAction(result);
        }
      }, null);

      return result;
    }

    /// <summary>
    /// Enables or disables project pattern generation on specific device.
    /// <para>Variable patterns are generated on build.</para>
    /// </summary>
    /// <param name="device">Device to customize.</param>
    /// <param name="enabled">Enables or disables generation.</param>
    /// <param name="targetProject">Target project for variable pattern.</param>
    /// <param name="customAction">Custom action for generated data point items.</param>
    public void SetAutogen(Item device, bool enabled, Item targetProject, Action<Item> customAction)
    {
      // Blocks until the async version finishes; exceptions thrown there surface from Wait wrapped
      // in an AggregateException.
      SetAutogenAsync(device, enabled, targetProject, customAction).Wait();
    }

    public async Task SetAutogenAsync(Item device, bool enabled, Item targetProject, Action<Item> customAction)
    {
      m_ParentManager.CheckContext();
      CheckDevice(device);
      m_ParentManager.CheckProject(targetProject);
      // Continues on the UI context, so the item changes below run there, just as the Send lambdas
      // do elsewhere.
      await GlobalContext.UIContext.MoveInto();

      // The ApiContext and the Ok execute context wrap all changes; ctx is awaited only after the
      // using block has disposed it.
      ActivityContextBase ctx = new SolutionManager.ApiContext();
      using (ctx)
      using (GlobalContext.CommandManager.CreateExecuteContext(BaseCommands.Ok, false).Item1)
      {
        // Only direct data point children of the device are changed, which matches where
        // AddDataPoint puts them.
        foreach (var dp in device.Children.OfType<Item>().Where(i => i.IsItem("datapoint")))
        {
          dp.Set(DataPointPropertiesSimpleMode.GenerateVariables, enabled);
          // The target project is stored as a reference even when enabled is false.
          dp.Set(DataPointPropertiesSimpleMode.GeneratedVariablesTargetProject, targetProject.GetRef());
          if (customAction != null)
          {
            customAction(dp);
          }
        }
      }

      await ctx;
    }

    /// <summary>
    /// Sets support for .NET drivers.
    /// </summary>
    /// <param name="plc">Target PLC Item.</param>
    /// <param name="enable">True if .NET drivers should be enabled, false otherwise.</param>
    public void SetNetDriversSupport(Item plc, bool enable)
    {
      // Writes the flag into the configuration object read from the PLC item, not into the PLC
      // item itself.
      m_ParentManager.CheckContext();
      m_ParentManager.CheckPlc(plc);

      GlobalContext.UIContext.Send(state =>
      {
        var cfg = ControllerProperties_Configuration.Configuration.Get(plc);
        ControllerConfigurationProperties.EnableDotnetProperty.Set(cfg, enable);
      }, null);
    }

    /// <summary>
    /// Sets a one-element mapping list and the transform parameters on a data point.
    /// </summary>
    public void SetMappingAndTransformation(Item dataPoint, bool reverse, String mappedVarName, TransformParameters transformParams)
    {
      m_ParentManager.CheckContext();
      CheckDataPoint(dataPoint);

      GlobalContext.UIContext.Send(state =>
      {
        // The variable name is stored in lower case, e.g. "Motor.Speed" becomes ["motor.speed"]; a
        // null name would throw here.
        mappedVarName = mappedVarName.ToLowerInvariant();
        // reverse selects the reverse mapping property; the other mapping definition is left
        // unchanged.
        if (reverse)
        {
          dataPoint.Set(DataPointProperties.RevMappingDefinition, new String[] { mappedVarName });
        }
        else
        {
          dataPoint.Set(DataPointProperties.MappingDefinition, new String[] { mappedVarName });
        }

        // A null argument is replaced with a new default TransformParameters, so the property is
        // always set.
        if (transformParams == null) transformParams = new TransformParameters();
        dataPoint.Set(DataPointProperties.TransformParametersProperty, transformParams);
      }, null);
    }

    #endregion
  }
}
