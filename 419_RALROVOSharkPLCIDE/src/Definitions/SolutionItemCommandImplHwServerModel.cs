/*
 * Registers add-commands for the hardware-server tree: a controller gains a channel, a channel
 * gains a device, and a device gains a data point. Each command creates the child through a shared
 * factory and renames it so it does not clash with the parent's existing children. It then stores
 * the child on the parent through AddCommandContract. The channel command attaches its child at
 * once. The device and data-point commands attach in a second delegate that reads that stored
 * result back, so it relies on the first delegate having run for the same parent.
 */
namespace RALROVO.SharkPLC.IDE.Definitions
{
    using System.ComponentModel.Composition;

    using RALROVO.ApplicationModel.Data;
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.Core.Extensions;
    using RALROVO.SharkPLC.IDE.Definitions.Commands;
    using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
    using RALROVO.SharkPLC.IDE.Definitions.HwServerModel;

    /// <summary>
    /// Defines the Item Commands.
    /// </summary>
    internal static class SolutionItemCommandImplHwServerModel
    {
        /// <summary>
        /// Captured once from Factory.Current when the class initializes, then reused by all three
        /// commands.
        /// </summary>
        private static Factory m_Factory = Factory.Current;


        #region Property Definitions.

        [ItemDefinition, Definition("controller")]
        private static IDefinitionChunk m_AddChannelCommandImplementation =
            ItemCommandDefinition.Create<Item, object>(
                SolutionItemCommandsHwServerModel.AddChannel,
                (x, par) =>
                {
                    var newChannelName = "server-channel";
                    var channelItem = (Item)m_Factory.Create("hw.server.channel", ItemProperties.NameProperty, newChannelName);
                    // The candidate name is checked against the parent x, so the result depends on
                    // the children x already holds.
                    var desiredName = SolutionRules.DetermineNonCollidingNewName(channelItem, x, newChannelName);
                    channelItem.SetName(desiredName);
                    x.Children.Add(channelItem);
                    // Recording the new channel as the result on x lets code outside this delegate
                    // retrieve the created item.
                    AddCommandContract.SetResult(x, channelItem);
                },
                SolutionRules.ItemCommandCanExecutePredicate);


        [ItemDefinition, Definition("hw.server.channel")]
        private static IDefinitionChunk m_AddDeviceCommandImplementation =
            ItemCommandDefinition.Create<Item, object>(
                SolutionItemCommandsHwServerModel.AddDevice,
                (x, par) =>
                {                    
                    // The "Device" name given here is replaced at once by a name derived from
                    // "device".
                    var deviceItem = (Item)m_Factory.Create("hw.server.device", ItemProperties.NameProperty, "Device");
                    var newDeviceName = "device";
                    var desiredName = SolutionRules.DetermineNonCollidingNewName(deviceItem, x, newDeviceName);
                    deviceItem.SetName(desiredName);
                    AddCommandContract.SetResult(x, deviceItem);
                },
                (x, par) =>
                {
                    // Retrieves the item that the creation delegate stored on this same parent,
                    // with null as the fallback.
                    var deviceItem = AddCommandContract.TryGetResult(x, (Item)null);
                    x.Children.Add(deviceItem);
                },
                (x, par) => SolutionRules.ItemCommandCanExecutePredicate(x, par) &&
                                          SolutionModel.ChannelProperties.CommunicationProtocol.Get(x) != DummyProtocolHwServerModel.Key,
                (x, par) => true);
        #endregion Property Definitions.


        [ItemDefinition, Definition("hw.server.device")]
        private static IDefinitionChunk m_AddDataPointCommandImplementation =
            ItemCommandDefinition.Create<Item, object>(
                SolutionItemCommandsHwServerModel.AddDataPoint,
                (x, par) =>
                {
                    var newPointName = "IO";
                    // Data points are named from "IO", then adjusted in the next steps to avoid
                    // clashing with existing children.
                    var pointItem = (Item)m_Factory.Create("hw.server.datapoint", ItemProperties.NameProperty, newPointName);
                    var desiredName = SolutionRules.DetermineNonCollidingNewName(pointItem, x, newPointName);
                    pointItem.SetName(desiredName);
                    AddCommandContract.SetResult(x, pointItem);
                },
                (x, par) =>
                {
                    var pointItem = AddCommandContract.TryGetResult(x, (Item)null);
                    // The data point joins the device's children only in this step, not when it is
                    // created.
                    x.Children.Add(pointItem);
                },
                SolutionRules.ItemCommandCanExecutePredicate,
                (x,par) => true);


    }
}
