/*
 * Builds lookup tables for deploying real-time channels from a controller's item tree. The factory
 * selects the enabled channels that match a link protocol and a communication protocol, then walks
 * each channel's enabled devices. Attribute devices supply per-channel attribute datapoints keyed
 * by attribute role. Data devices supply their groups, and each group's data and attribute
 * datapoints are found through the datapoints' group references. The tables are built in one pass
 * and handed to a private constructor, so the factory is the only way to get an instance.
 */
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;
using System.Collections.Generic;
using System.Linq;



namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// The properties return the very arrays and dictionaries the factory built, not copies, so a
    /// caller that edits them changes what every other holder of this container sees.
    /// </summary>
    public class RealTimeChannelDeployStructuresContainer
    {
        private readonly static RALROVO.SharkPLC.ExecutableImage.FqNameAndOffset m_FqEmpty = new RALROVO.SharkPLC.ExecutableImage.FqNameAndOffset("", 0);

        private readonly Item[] m_Channels;
        /// <summary>
        /// Holds only channels that have an attribute device; a channel without one has no key
        /// here.
        /// </summary>
        private readonly Dictionary<Item, Dictionary<DataPointAttributeRole, Item>> m_ChannelAtrributes;
        /// <summary>
        /// Keyed by channel; every selected channel has an entry, possibly an empty array, listing
        /// its devices whose role is not Attribute.
        /// </summary>
        private readonly Dictionary<Item, Item[]> m_Devices;
        /// <summary>
        /// Keyed by data device; the value is that device's group children in SortOrderProperty
        /// order.
        /// </summary>
        private readonly Dictionary<Item, Item[]> m_Groups;
        /// <summary>
        /// Keyed by group item, mapping each attribute role to the attribute datapoint that
        /// references the group.
        /// </summary>
        private readonly Dictionary<Item, Dictionary<DataPointAttributeRole, Item>> m_GroupAttributes;
        /// <summary>
        /// Keyed by group item; the value holds the data-role datapoints that reference the group.
        /// </summary>
        private readonly Dictionary<Item, Item[]> m_DataPoints;

        public Item[] Channels
        {
            get
            {
                return this.m_Channels;
            }
        }
        public Dictionary<Item, Dictionary<DataPointAttributeRole, Item>> ChannelAttributes
        {
            get
            {
                return this.m_ChannelAtrributes;
            }
        }
        public Dictionary<Item, Item[]> Devices
        {
            get
            {
                return this.m_Devices;
            }
        }
        public Dictionary<Item, Item[]> Groups
        {
            get
            {
                return this.m_Groups;
            }
        }
        public Dictionary<Item, Dictionary<DataPointAttributeRole, Item>> GroupAttributes
        {
            get
            {
                return this.m_GroupAttributes;
            }
        }
        public Dictionary<Item, Item[]> DataPoints
        {
            get
            {
                return this.m_DataPoints;
            }
        }

        /// <summary>
        /// Private, so instances come only from FillUpDeployContainer.
        /// </summary>
        private RealTimeChannelDeployStructuresContainer(
            Item[] channels,
            Dictionary<Item, Dictionary<DataPointAttributeRole, Item>> channelAttributes,
            Dictionary<Item, Item[]> devices,
            Dictionary<Item, Item[]> groups,
            Dictionary<Item, Dictionary<DataPointAttributeRole, Item>> groupAttributes,
            Dictionary<Item, Item[]> dataPoints)
        {
            m_Channels = channels;
            m_ChannelAtrributes = channelAttributes;
            m_Devices = devices;
            m_Groups = groups;
            m_GroupAttributes = groupAttributes;
            m_DataPoints = dataPoints;
        }
        /// <summary>
        /// Passes null for both sort functions, which keeps devices and datapoints in the order the
        /// tree yields them.
        /// </summary>
        public static RealTimeChannelDeployStructuresContainer FillUpDeployContainer(Protocol linkProtocolKey,
                                                                                Protocol communicationProtocolKey,
            Item controller)
        {
            return FillUpDeployContainer(linkProtocolKey, communicationProtocolKey, controller, null, null);
        }
        public static RealTimeChannelDeployStructuresContainer FillUpDeployContainer(Protocol linkProtocolKey,
                                                                                Protocol communicationProtocolKey,
            Item controller,
            Func<Item,long> deviceSortFunction,
            Func<Item, long> dataPointSortFunction)
        {

            // ToArray fixes the channel order here, and the loop below indexes into it; a channel
            // must match both protocols and be enabled to be deployed.
            var channels = (from child in ((TreeModel)controller).Children.WhereIsItem("channel").OfType<Item>()
                            where (ChannelProperties.LinkProtocol.Get(child) == linkProtocolKey)
                            && (ChannelProperties.CommunicationProtocol.Get(child) == communicationProtocolKey)
                            && (ItemProperties.EnabledProperty.Get(child) == true)
                            select child).ToArray();
            Dictionary<Item, Item[]> deviceDict = new Dictionary<Item, Item[]>();
            Dictionary<Item, Dictionary<DataPointAttributeRole, Item>> ChannelAttributes = new Dictionary<Item, Dictionary<DataPointAttributeRole, Item>>();

            Dictionary<Item, Item[]> GroupDict = new Dictionary<Item, Item[]>();
            Dictionary<Item, Dictionary<DataPointAttributeRole, Item>> GroupAttributes = new Dictionary<Item, Dictionary<DataPointAttributeRole, Item>>();

            Dictionary<Item, Item[]> DataPointDict = new Dictionary<Item, Item[]>();



            for (int i = 0; i < channels.Length; i++)
            {
                Item[] deviceArr;

                // Only the channel's direct enabled "device" children are considered; disabled
                // devices are left out of every table.
                var deviceCol = from device in ((TreeModel)channels[i]).Children.WhereIsItem("device").OfType<Item>()
                                where ItemProperties.EnabledProperty.Get(device) == true
                                select device;


                // OrderBy is stable, so devices with equal keys keep their tree order.
                if (deviceSortFunction != null)
                {
                    deviceArr = deviceCol.OrderBy(deviceSortFunction).ToArray();
                }
                else
                {
                    deviceArr = deviceCol.ToArray();
                }


                List<Item> devicesInDeploy = new List<Item>();


                foreach (var device in deviceArr)
                {
                    var deviceRole = DeviceProperties.DeviceRoleProperty.Get(device);

                    // Data devices and any role other than Attribute are listed for deployment;
                    // only Data devices are expanded into groups below.
                    if (deviceRole != DeviceRole.Attribute)
                    {
                        devicesInDeploy.Add(device);
                    }
                    
                    if (deviceRole == DeviceRole.Attribute)
                    {

                        var dataPointsInDevice = from x in ((TreeModel)device).Children.WhereIsItem("datapoint").OfType<Item>()
                                                 where DataPointProperties.RoleProperty.Get(x) == DataPointRole.Attribute
                                                 select x;
                        // Add and ToDictionary throw if a channel has a second attribute device or
                        // two attribute datapoints share an attribute role.
                        ChannelAttributes.Add(channels[i], dataPointsInDevice.ToDictionary(x => DataPointProperties.AttributeRoleProperty.Get(x), x => x));
                    }
                    else if (deviceRole == DeviceRole.Data)
                    {


                        // Despite its name, this list collects the device's group items, in
                        // SortOrderProperty order.
                        List<Item> sortedDataPointsInGroup = new List<Item>(10);



                        Dictionary<Item, List<Item>> tempDictDatapointsInGroup = new Dictionary<Item, List<Item>>();

                        Dictionary<Item, Dictionary<DataPointAttributeRole, Item>> tempDictAttsInGroup = new Dictionary<Item, Dictionary<DataPointAttributeRole, Item>>();

                        // Children are visited by SortOrderProperty, so groups are recorded in
                        // that order and each group's datapoints start in that order too.
                        foreach (var child in ((TreeModel)device).Children.OfType<Item>().OrderBy(DataPointProperties.SortOrderProperty.Get))
                        {
                            if (child.IsItem("group"))
                            {
                                sortedDataPointsInGroup.Add(child);
                                continue;
                            }

                            if (!child.IsItem("datapoint"))
                                continue;

                            // A datapoint is attached to the group its reference points at, not to
                            // its position in the tree; a datapoint whose reference has no Item
                            // target is skipped.
                            var currentGroup = DataPointProperties.GroupReferenceProperty.Get(child).Target as Item;

                            if (currentGroup == null)
                                continue;

                            var dataPointRole = DataPointProperties.RoleProperty.Get(child);

                            if (dataPointRole == DataPointRole.Data)
                            {
                                tempDictDatapointsInGroup.GetCreate(currentGroup, () => new List<Item>(5)).Add(child);
                            }
                            else if (dataPointRole == DataPointRole.Attribute)
                            {
                                // Two attribute datapoints with the same attribute role on one
                                // group make this Add throw.
                                tempDictAttsInGroup.GetCreate(currentGroup, () => new Dictionary<DataPointAttributeRole, Item>(4)).Add(DataPointProperties.AttributeRoleProperty.Get(child), child);
                            }

                        }

                        // Every data device gets an entry, even with no groups, in which case the
                        // array is empty.
                        GroupDict.Add(device, sortedDataPointsInGroup.ToArray());
                        foreach (var item in tempDictDatapointsInGroup)
                        {
                            if (dataPointSortFunction != null)
                            {
                                // DataPointDict is shared across all devices and channels, so a
                                // group already added from an earlier device makes Add throw here.
                                DataPointDict.Add(item.Key, item.Value.OrderBy(dataPointSortFunction).ToArray());
                            }
                            else
                            {
                                DataPointDict.Add(item.Key, item.Value.ToArray());
                            }
                        }
                        for (int j = 0; j < sortedDataPointsInGroup.Count; j++)
                        {

                            // Each of this device's groups is passed to GetCreate with an
                            // empty-array factory, so a group that no datapoint referenced can
                            // still get an entry here.
                            DataPointDict.GetCreate(sortedDataPointsInGroup[j], () => new Item[0]);
                        }

                        foreach (var item in tempDictAttsInGroup)
                        {
                            // Like DataPointDict, GroupAttributes is shared across devices, so a
                            // repeated group key makes Add throw.
                            GroupAttributes.Add(item.Key, item.Value);
                        }
                        for (int j = 0; j < sortedDataPointsInGroup.Count; j++)
                        {

                            // A group without attribute datapoints is passed to GetCreate with an
                            // empty-dictionary factory, so callers can look up every group of the
                            // device.
                            GroupAttributes.GetCreate(sortedDataPointsInGroup[j], () => new Dictionary<DataPointAttributeRole, Item>(0));
                        }

                    }


                }

                // Added after all devices of the channel are processed, so devicesInDeploy is
                // complete; a channel repeated in the controller's children would make this Add
                // throw.
                deviceDict.Add(channels[i], devicesInDeploy.ToArray());


            }

            return new RealTimeChannelDeployStructuresContainer(
            channels,
             ChannelAttributes,
             deviceDict,
             GroupDict,
             GroupAttributes,
             DataPointDict);
        }
    }
}
