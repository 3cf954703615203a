using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Net.SollaRix;
using RALROVO.SharkPLC.ExecutableImage.Net.SollaRix.Communications.Drivers.Client.SollaRix;

namespace RALROVO.Tests.SharkPlc
{
    /// <summary>
    /// Executable images for the tests, made with 236's writer. The VM image inside is laid out as
    /// 257 reads it (the linker that makes it does not ship): the global header with its ident
    /// table from offset 120 (UTF-16 names), a namespace "Main" and REAL variables (type UID 9).
    /// </summary>
    internal static class SharkImages
    {
        public static byte[] VmImage(params string[] variables)
        {
            var names = new List<string> { "Main" };
            names.AddRange(variables);
            var idents = new MemoryStream();
            var offsets = new List<uint>();
            foreach (var name in names)
            {
                offsets.Add((uint)idents.Length);
                var bytes = Encoding.Unicode.GetBytes(name + "\0");
                idents.Write(bytes, 0, bytes.Length);
            }
            var header = new byte[120 + ((idents.Length + 3) & ~3)];
            BitConverter.GetBytes((uint)idents.Length).CopyTo(header, 36);
            idents.ToArray().CopyTo(header, 120);
            var ms = new MemoryStream();
            var bw = new BinaryWriter(ms);
            bw.Write(0x49494949u);
            bw.Write(header.Length);
            bw.Write(header);
            bw.Write((15u << 24) | 2u);      // namespace: UID, name
            bw.Write(100u);
            bw.Write(offsets[0]);
            for (int i = 0; i < variables.Length; i++)
            {
                bw.Write((17u << 24) | 0x16u); // variable: UID, name, namespace UID, type UID
                bw.Write(200u + (uint)i);
                bw.Write(offsets[i + 1]);
                bw.Write(100u);
                bw.Write(9u);
            }
            return ms.ToArray();
        }

        /// <summary>
        /// An image with one TCP channel (version 3, the first with endpoint ids) per device port: channel id = endpoint id = 10 + index,
        /// a SollaRix (Zendetor) device 1 on 127.0.0.1:port with a read group 3 at "/values"
        /// whose variable "temp" (REAL, offset 0) is read from the device's value "temp".
        /// </summary>
        public static SharkExecutableImage Create(string vendorId, params int[] devicePorts)
        {
            SharkExecutableImage.SectionFactory.RegisterCreator(new SollaRixDriverSectionCreator(null));
            var image = new SharkExecutableImage(Endianness.Little, 1, Guid.NewGuid(), 7);
            image.ExecParamsSection = new ExecutionParamsSection(image, 1);
            var vm = VmImage("temp", "err", "stamp", "block", "force");
            image.VmImageSection = new VmImageSection(image, 1, vm, vm, false);
            image.CommunicationUidSection = new CommunicationUidSection(image, 1);
            image.RealTimePartitionCommunications = new RealTimeCommunicationSection(image, 1);
            image.TasksSection = new TasksSection(image, 1);
            var communications = new IntegrationCommunicationSection(image);
            var channels = new List<ChannelSection>();
            for (uint i = 0; i < devicePorts.Length; i++)
            {
                var channel = new TcpChannelSection(image, 3, 10 + i);
                var endPoint = new TcpUdpIPEndPoint(channel, 10 + i) { IPAddress = IPAddress.Loopback, Port = (ushort)devicePorts[i] };
                var driver = new ZendetorSection(endPoint, 1);
                endPoint.DriverSection = driver;
                var device = new IntegrationDevice(driver, FqNameAndOffset.Empty, FqNameAndOffset.Empty,
                    new ZendetorDeviceAddress(driver, vendorId, "1234-5678", "user", false, "", 100, 100, "", "", 0, "", 0, "") { DeviceId = 1 });
                var group = new ReadOnlyVariableGroup(driver, TimeSpan.FromSeconds(1), new FqNameAndOffset("err", 0),
                    new FqNameAndOffset("stamp", 0), new FqNameAndOffset("block", 0), new FqNameAndOffset("force", 0));
                group.GroupAddress = new ZendetorGroupAddress(group, "/values", GroupContent.FloatValue, 3);
                group.AddVariables(new VariableAddress[] { new ZendetorVariableAddress(group, new FqNameAndOffset("temp", 0), null, StTargetType.Real, RALROVO.SharkPLC.ExecutableImage.Net.SollaRix.ValueType.FloatValue, "temp", 0) });
                device.AddVariableGroups(new VariableGroup[] { group });
                driver.AddDevice(device);
                channel.AddEndpoints(new TcpUdpEndPoint[] { endPoint });
                channels.Add(channel);
            }
            communications.AddChannels(channels);
            image.IntegrationPartitionCommunications = communications;
            return image;
        }

        public static byte[] ToBytes(SharkExecutableImage image)
        {
            var ms = new MemoryStream();
            image.WriteToStream(ms, true);
            return ms.ToArray();
        }
    }
}
