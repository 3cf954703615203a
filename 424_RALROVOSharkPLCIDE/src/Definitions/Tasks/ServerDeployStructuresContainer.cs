/*
 * Collects the deploy structures for one protocol pair: the controller's enabled server channels
 * that use the given link and communication protocols, each channel's enabled devices, and each of
 * those devices' data points. FillUpDeployContainer runs the three private queries in a fixed
 * order, each one working on the previous query's result. The container then stores the results.
 * Its getters return the stored array and dictionaries themselves, so every caller shares the same
 * collections.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public class ServerDeployStructuresContainer
    {
        /// <summary>
        /// Channels that passed both the protocol filter and the enabled filter, kept in the order
        /// the controller's children enumerate them.
        /// </summary>
        private RALROVO.ApplicationModel.Infrastructure.Document.Item[] m_Channels;
        public RALROVO.ApplicationModel.Infrastructure.Document.Item[] Channels
        {
            get { return m_Channels; }
        }

        /// <summary>
        /// Keyed by channel. Every channel in m_Channels has an entry here, which is an empty array
        /// when the channel has no enabled device children.
        /// </summary>
        private Dictionary<RALROVO.ApplicationModel.Infrastructure.Document.Item, RALROVO.ApplicationModel.Infrastructure.Document.Item[]> m_Devices;
        public Dictionary<RALROVO.ApplicationModel.Infrastructure.Document.Item, RALROVO.ApplicationModel.Infrastructure.Document.Item[]> Devices
        {
            get { return m_Devices; }
        }

        /// <summary>
        /// Keyed by device alone. To find which channel a data point's device belongs to, look it
        /// up through m_Devices.
        /// </summary>
        private Dictionary<RALROVO.ApplicationModel.Infrastructure.Document.Item, RALROVO.ApplicationModel.Infrastructure.Document.Item[]> m_DataPoints;
        public Dictionary<RALROVO.ApplicationModel.Infrastructure.Document.Item, RALROVO.ApplicationModel.Infrastructure.Document.Item[]> DataPoints
        {
            get { return m_DataPoints; }
        }

        /// <summary>
        /// Private, so instances are built only through FillUpDeployContainer. The collections are
        /// stored as they are passed in.
        /// </summary>
        private ServerDeployStructuresContainer(RALROVO.ApplicationModel.Infrastructure.Document.Item[] channels, Dictionary<RALROVO.ApplicationModel.Infrastructure.Document.Item, RALROVO.ApplicationModel.Infrastructure.Document.Item[]> devices, Dictionary<RALROVO.ApplicationModel.Infrastructure.Document.Item, RALROVO.ApplicationModel.Infrastructure.Document.Item[]> dataPoints)
        {
            this.m_Channels = channels;
            this.m_Devices = devices;
            this.m_DataPoints = dataPoints;
        }

        
        private static RALROVO.ApplicationModel.Infrastructure.Document.Item[] GetChannels(RALROVO.SharkPLC.IDE.Definitions.SolutionModel.Protocol linkProtocolKey, RALROVO.SharkPLC.IDE.Definitions.SolutionModel.Protocol communicationProtocolKey, DeployTaskParameters deployParams)
        {

            // The controller is cast to TreeModel so its children can be walked, and the cast
            // throws if the controller is some other type. Only Item children with typeid
            // hw.server.channel are kept.
            var channels = ((TreeModel)deployParams.Controller).Children.WhereIsItem<object>(typeid: "hw.server.channel")
              .OfType<RALROVO.ApplicationModel.Infrastructure.Document.Item>().Where(x =>
              {
                  // Both protocols must match. A channel with the right link protocol but a
                  // different communication protocol is dropped.
                  var isCorrectProtocolClient = RALROVO.SharkPLC.IDE.Definitions.SolutionModel.ChannelProperties.LinkProtocol.Get(x) == linkProtocolKey &&
                                                      RALROVO.SharkPLC.IDE.Definitions.SolutionModel.ChannelProperties.CommunicationProtocol.Get(x) == communicationProtocolKey ;
                  // Disabled channels are excluded here, so their devices and data points never
                  // reach the later queries.
                  bool enabled = ItemProperties.EnabledProperty.Get(x);


                  return isCorrectProtocolClient && enabled;
              }).ToArray();

            return channels;
        }

        private static Dictionary<RALROVO.ApplicationModel.Infrastructure.Document.Item, RALROVO.ApplicationModel.Infrastructure.Document.Item[]> GetDevices(RALROVO.ApplicationModel.Infrastructure.Document.Item[] channels)
        {
            var devices = new Dictionary<RALROVO.ApplicationModel.Infrastructure.Document.Item, RALROVO.ApplicationModel.Infrastructure.Document.Item[]>();
            for (int i = 0; i < channels.Length; i++)
            {
                // Each channel is walked as a TreeModel, and only its enabled children with typeid
                // hw.server.device are kept.
                RALROVO.ApplicationModel.Infrastructure.Document.Item[] modbusSlaveDevices = ((TreeModel)channels[i]).Children.WhereIsItem<object>(typeid: "hw.server.device")
              .OfType<RALROVO.ApplicationModel.Infrastructure.Document.Item>().Where(x =>
              {
                  bool enabled = ItemProperties.EnabledProperty.Get(x);
                  return enabled;
              }).ToArray();

                // Dictionary.Add throws ArgumentException if the same channel appears twice in the
                // array.
                devices.Add(channels[i], modbusSlaveDevices);
            }

            return devices;
        }

        private static Dictionary<RALROVO.ApplicationModel.Infrastructure.Document.Item, RALROVO.ApplicationModel.Infrastructure.Document.Item[]> GetDataPoints(Dictionary<RALROVO.ApplicationModel.Infrastructure.Document.Item, RALROVO.ApplicationModel.Infrastructure.Document.Item[]> devices)
        {

            var dataPoints = new Dictionary<RALROVO.ApplicationModel.Infrastructure.Document.Item, RALROVO.ApplicationModel.Infrastructure.Document.Item[]>();

            // Devices from all channels are walked together, so the result is keyed by device with
            // no channel grouping.
            foreach (var item in devices.Values)
            {
                foreach (var device in item)
                {
                    bool enabled = ItemProperties.EnabledProperty.Get(device);
                    if (enabled)
                    {
                        // Data points are taken without an enabled check, so disabled data points
                        // under an enabled device are included.
                        var deviceDataPoint = ((TreeModel)device).Children.WhereIsItem<object>(typeid: "hw.server.datapoint")
             .OfType<RALROVO.ApplicationModel.Infrastructure.Document.Item>().ToArray();

                        // Add throws if the same device item appears under more than one channel.
                        dataPoints.Add(device, deviceDataPoint);
                    }
                }
            }

            return dataPoints;
        }


        /// <summary>
        /// The order matters: devices come from the filtered channels and data points from those
        /// devices, so a channel that fails the filter drops its whole subtree. Example: one
        /// matching, enabled channel with one enabled and one disabled device gives one Devices
        /// entry holding one device, and one DataPoints entry for that device.
        /// </summary>
        public static ServerDeployStructuresContainer FillUpDeployContainer(RALROVO.SharkPLC.IDE.Definitions.SolutionModel.Protocol linkProtocolKey, RALROVO.SharkPLC.IDE.Definitions.SolutionModel.Protocol communicationProtocolKey, DeployTaskParameters deployParams)
        {
            var channels = GetChannels(linkProtocolKey: linkProtocolKey, communicationProtocolKey: communicationProtocolKey, deployParams);
            var devices = GetDevices(channels);
            var dataPoints = GetDataPoints(devices);

            var resultContainer = new ServerDeployStructuresContainer(channels, devices, dataPoints);

            return resultContainer;
        }
    }
}
