/*
 * Implements the two SmaNet commands for channel items and supplies the device naming scheme they
 * pass on. Each invocation builds a fresh PhotonSmaDeviceNamingGenerator for the invoked channel
 * and hands it to SmaNetHelpers. On construction the generator collects the SmaNet channels under
 * the invoked channel's parent. It then indexes their existing devices in two ways: numeric
 * indexes already taken per device prefix, and serial numbers already tied to a name.
 * GetDeviceName reuses the name of a known serial number. Otherwise it takes the lowest free index
 * for the prefix and records it, so later calls on the same generator do not hand it out again.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using RALROVO.Core.Gettext;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    internal static class CommandImplSmaNet
    {
        #region Create SmaNet device command
        /// <summary>
        /// Creation is enabled only in the default editing mode, and only when no activity is keyed
        /// by a RoutedCommand or the internal activity context is active.
        /// </summary>
        [ItemDefinition, Definition("channel")]
        private static IDefinitionChunk m_CreateSmaNetDeviceCommandImplementation =
            ItemCommandDefinition.Create(PhotonSmaNetCommands.CreateSmaNetDevice, async (Item channel, object par) =>
            {
                await SmaNetHelpers.ProcessCreateDeviceCmd(channel, new PhotonSmaDeviceNamingGenerator(channel));
            }, (Item x, object par) => (!KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() || InternalActivityContext.IsActive) && EditingModes.Default.IsCurrent());
        #endregion


        #region Search for devices command
        /// <summary>
        /// Search has no enabling condition of its own, and a new generator per run means names
        /// reflect the devices present at that moment.
        /// </summary>
        [ItemDefinition, Definition("channel")]
        private static IDefinitionChunk m_SearchForDevicesCommandImplementation =
            ItemCommandDefinition.Create(PhotonSmaNetCommands.SearchForDevices, async (Item channel, object par) =>
            {
                await SmaNetHelpers.ProcessSearchForDevicesCmd(channel, new PhotonSmaDeviceNamingGenerator(channel));
            }, (Item x, object par) => true);
        #endregion
    }

    public class PhotonSmaDeviceNamingGenerator : IDeviceNamingGenerator
    {
        private readonly Item[] m_Channels;
        /// <summary>
        /// Maps a device prefix to the ids already used in names of the form NNN_prefix.
        /// </summary>
        private Dictionary<string, SortedSet<int>> m_DevSortedIndexes;
        /// <summary>
        /// Maps a serial number to the existing device name first found for it.
        /// </summary>
        private Dictionary<uint, string> m_DeviceSerialNumberIndexer;
        SmaDictionary m_SmaDictionary = SmaDictionary.GetInstance();

        public PhotonSmaDeviceNamingGenerator(Item channel)
        {
            // The invoked channel is included whenever its own protocol is SmaNet, so indexes are
            // shared across all SmaNet channels under one parent.
            m_Channels = channel.Parent.Children.WhereIsItem("channel")
                .Where(x => ChannelProperties.CommunicationProtocol.Get(x) == SmaNetProtocol.Key)
                .Select(x => x as Item)
                .ToArray();

            m_DevSortedIndexes = new Dictionary<string, SortedSet<int>>();
            m_DeviceSerialNumberIndexer = new Dictionary<uint, string>();
            // Both indexers walk m_Channels, so it must be filled before these calls.
            GetDeviceIndexer();
            GetDeviceSerialNumbersIndexer();
        }

        /// <summary>
        /// The post-increment tests index before raising it, so ids 1 through 999 are checked in
        /// order; for the set {1,2,4} it returns 3, with all 999 taken it returns 1000, and for an
        /// unknown prefix it returns 0.
        /// </summary>
        private int FindFirstUsableDeviceIndex(string devPrefix)
        {
            int index = 0;

            if (m_DevSortedIndexes.TryGetValue(devPrefix, out SortedSet<int> sortedSet))
            {
                while (index++ < 999)
                {
                    if (!sortedSet.Contains(index))
                    {
                        return index;
                    }
                }
            }

            return index;
        }

        private void GetDeviceIndexer()
        {
            foreach (var channel in m_Channels)
            {
                foreach (var dev in channel.Children)
                {
                    string devName = ((Item)dev).GetName();
                    string devPrefix = m_SmaDictionary.GetDevicePrefixFromDeviceName(devName);

                    if (string.IsNullOrEmpty(devPrefix))
                    {
                        continue;
                    }

                    if (!m_DevSortedIndexes.TryGetValue(devPrefix, out SortedSet<int> sortedSet))
                    {
                        sortedSet = new SortedSet<int>();
                        m_DevSortedIndexes.Add(devPrefix, sortedSet);
                    }

                    // Only a name with exactly one underscore and a numeric first part adds an id,
                    // e.g. "003_X" adds 3, while "X" or "1_a_b" add none even though their prefix
                    // entry is still created.
                    string[] splitStr = devName.Split('_');
                    int devId = 0;

                    if (splitStr.Length == 2 && int.TryParse(splitStr[0], out devId))
                    {
                        if (!sortedSet.Contains(devId))
                        {
                            sortedSet.Add(devId);
                        }
                    }
                }
            }
        }

        private void GetDeviceSerialNumbersIndexer()
        {
            m_DeviceSerialNumberIndexer = new Dictionary<uint, string>();

            SmaDictionary smaDictionary = SmaDictionary.GetInstance();

            foreach (var channel in m_Channels)
            {
                foreach (Item item in channel.Children)
                {
                    // An exception while reading one item skips only that item, and indexing
                    // continues with the next.
                    try
                    {
                        if (DeviceProperties.DeviceParameters.Get(item) is SmaNetDeviceParameters devParam)
                        {
                            uint serialNumber = SmaNetDeviceParameters.SerialNumber.Get(devParam);
                            string deviceType = SmaNetDeviceParameters.DeviceType.Get(devParam);

                            if (string.IsNullOrEmpty(deviceType))
                            {
                                continue;
                            }

                            string devName = item.GetName();

                            string devPrefix = smaDictionary.GetDevicePrefix(deviceType);

                            // A serial number is kept only for the first device found with it
                            // whose name ends with an underscore plus the prefix of its stored
                            // type.
                            if (!m_DeviceSerialNumberIndexer.ContainsKey(serialNumber) && devName.EndsWith("_" + devPrefix))
                            {
                                m_DeviceSerialNumberIndexer.Add(serialNumber, devName);
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// With no serial match and prefix P holding {1,2}, this returns "003_P" and records 3,
        /// while an unseen prefix starts at "001_P". The new name is not added to the serial index,
        /// so repeating a serial on the same generator yields another id.
        /// </summary>
        public string GetDeviceName(string deviceType, uint serialNumber)
        {
            if (m_DeviceSerialNumberIndexer.TryGetValue(serialNumber, out string devName))
            {
                return devName;
            }

            string devPrefix = m_SmaDictionary.GetDevicePrefix(deviceType);

            int devId = 1;

            if (m_DevSortedIndexes.TryGetValue(devPrefix, out SortedSet<int> sortedSet))
            {
                devId = FindFirstUsableDeviceIndex(devPrefix);

                if (!sortedSet.Contains(devId))
                {
                    sortedSet.Add(devId);
                }
            }
            else
            {
                sortedSet = new SortedSet<int>();
                m_DevSortedIndexes[devPrefix] = sortedSet;
                sortedSet.Add(devId);
            }

            return string.Format("{0:D3}_{1}", devId, devPrefix);
        }
    }
}
