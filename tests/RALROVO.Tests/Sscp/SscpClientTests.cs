/*
 * Tests the SSCP protocol parser and the TCP client against SscpPeer, a device that runs in the
 * test process. The peer listens on a loopback port chosen by the system and serves one connection
 * at a time on a background thread. Each test first sets the peer's public state (variables,
 * files, history records, delays and fault switches). It then connects a SharkTcpClient to
 * peer.Port, logs in as admin/secret, and checks both the client's results and what the peer
 * recorded. The last test uses the parser alone to build a login message, check its checksum,
 * parse it and turn an error response into an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using Xunit;

namespace RALROVO.Tests.Sscp
{
    /// <summary>
    /// The SSCP protocol (334's ProtocolParser) and the client over TCP (319's SharkClient with its
    /// TCP transport) against a small SSCP peer on loopback.
    /// </summary>
    public class SscpClientTests
    {
        /// <summary>
        /// Address 1 is used by both sides: the peer's parsers are built for it, and every client
        /// call passes it.
        /// </summary>
        const byte Slave = 1;

        /// <summary>
        /// An SSCP device stand-in: frames are slave byte, function and length words, data and the
        /// checksum the parser of the given type checks (replies carry none). It logs in admin/secret
        /// (MD5 of the password, as the client sends it), keeps 4-byte variables by uid, answers reads and
        /// writes, and refuses other logins with WrongLogin and a spoilt checksum with InvalidCrc through
        /// the parser's own error response.
        /// </summary>
        internal sealed class SscpPeer : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system pick a free port, which Port reads back once the listener has
            /// started.
            /// </summary>
            readonly TcpListener m_Listener = new TcpListener(IPAddress.Loopback, 0);
            /// <summary>
            /// m_Requests is assigned in the constructor with the chosen checksum type. m_Replies
            /// has no checksum, so its error responses carry no footer, and neither do the frames
            /// Reply builds.
            /// </summary>
            readonly ProtocolParser m_Requests, m_Replies = new ProtocolParser(512, new byte[] { Slave }, ProtocolParser.ChecksumType.None);
            readonly Thread m_Thread;
            /// <summary>
            /// A uid must be present with a 4-byte array before a read or write reaches it; writes
            /// copy into the existing array, and an unknown uid throws, which ends Serve through
            /// its catch.
            /// </summary>
            public readonly Dictionary<uint, byte[]> Variables = new Dictionary<uint, byte[]>();
            public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
            /// <summary>
            /// When set, each non-empty chunk sent back by ReceiveDataChunk has its first data byte
            /// inverted.
            /// </summary>
            public bool CorruptChunks;
            /// <summary>This many file chunks sent to the peer get no reply (as if lost on the line).</summary>
            public int DropChunkReplies;
            /// <summary>System commands received (command, parameter byte); accepting takes AcceptTime.</summary>
            public readonly List<Tuple<SystemCommand, byte>> SystemCommands = new List<Tuple<SystemCommand, byte>>();
            /// <summary>
            /// The peer sleeps this long on the serving thread before answering AcceptNewImage,
            /// which delays the reply by the same time.
            /// </summary>
            public TimeSpan AcceptTime;
            /// <summary>The answer to a device-driver command (channel id, the driver's frame); the frames received.</summary>
            public Func<uint, byte[], byte[]> DriverCommand = (channel, frame) => new byte[0];
            public readonly List<Tuple<uint, byte[]>> DriverCommands = new List<Tuple<uint, byte[]>>();
            /// <summary>The identification GetBasicInfo answers, and the clock setups received (command, ticks).</summary>
            public long SerialNumber = 0x1122334455667788;
            public readonly List<Tuple<TimeSetupCommand, long>> TimeSetups = new List<Tuple<TimeSetupCommand, long>>();
            /// <summary>The history records by history uid, in time order, and the history requests answered.</summary>
            public readonly Dictionary<uint, List<Tuple<DateTime, byte[]>>> History = new Dictionary<uint, List<Tuple<DateTime, byte[]>>>();
            public int HistoryRequests;
            /// <summary>
            /// The file the current send or receive sequence works on. It is set by
            /// InitiateDataSend or InitiateDataReceive and read by the chunk and finish requests,
            /// so those requests must come after an initiate.
            /// </summary>
            string m_Upload;
            public int Port => ((IPEndPoint)m_Listener.LocalEndpoint).Port;

            /// <summary>
            /// The listener is started before the thread, so Port is valid as soon as the
            /// constructor returns, and clients can connect before the first accept.
            /// </summary>
            public SscpPeer(ProtocolParser.ChecksumType requests = ProtocolParser.ChecksumType.None)
            {
                m_Requests = new ProtocolParser(512, new byte[] { Slave }, requests);
                m_Listener.Start();
                m_Thread = new Thread(Serve) { IsBackground = true };
                m_Thread.Start();
            }

            /// <summary>
            /// Accepts one client at a time. For each request it reads the 5-byte header, then the
            /// data and footer. The checksum covers the first 5 + len bytes and is checked against
            /// the footer stored right after them. A bad checksum gets an InvalidCrc error; a null
            /// reply writes nothing. The loop ends when the listener stops or any exception escapes
            /// Answer.
            /// </summary>
            void Serve()
            {
                try
                {
                    while (true)
                    {
                        using (var client = m_Listener.AcceptTcpClient())
                        {
                            var stream = client.GetStream();
                            // The header, data and footer of one request must fit in these 1024
                            // bytes.
                            var frame = new byte[1024];
                            while (ReadExactly(stream, frame, 0, 5))
                            {
                                // The length word is big-endian: bytes 0x01 and 0x2C give 300 data
                                // bytes.
                                int len = (frame[3] << 8) | frame[4];
                                // The footer length depends on the parser's checksum type, so the
                                // same loop serves peers built with and without a checksum.
                                if (!ReadExactly(stream, frame, 5, len + m_Requests.GetFooterLength()))
                                    break;
                                ushort function = (ushort)((frame[1] << 8) | frame[2]);
                                var reply = m_Requests.CheckChecksum(frame, 0, 5 + len, 5 + len) ? Answer(frame, function, 5, len)
                                    : m_Replies.CreateErrorResponse(function, ErrorCodes.InvalidCrc);
                                if (reply != null)
                                    stream.Write(reply, 0, reply.Length);
                            }
                        }
                    }
                }
                catch (Exception) { }
            }

            static bool ReadExactly(NetworkStream s, byte[] buffer, int offset, int count)
            {
                while (count > 0)
                {
                    int n = s.Read(buffer, offset, count);
                    // Read returns 0 once the client has closed, and the false result ends that
                    // connection's loop.
                    if (n == 0) return false;
                    offset += n; count -= n;
                }
                return true;
            }

            /// <summary>
            /// Builds a success frame: slave, function with the success mask ORed in, a big-endian
            /// length word, then the data with no checksum. For example, 4 data bytes give length
            /// bytes 0 and 4 and a 9-byte frame.
            /// </summary>
            byte[] Reply(ushort function, byte[] data)
            {
                var r = new byte[5 + data.Length];
                function |= ProtocolParser.SscpSuccessMask;
                r[0] = Slave; r[1] = (byte)(function >> 8); r[2] = (byte)function;
                r[3] = (byte)(data.Length >> 8); r[4] = (byte)data.Length;
                data.CopyTo(r, 5);
                return r;
            }

            byte[] Answer(byte[] f, ushort function, int at, int len)
            {
                switch (function)
                {
                    case ProtocolParser.SscpFuncLogin:
                        // The login is parsed from the start of the frame, and the password is
                        // compared as the MD5 of "secret" encoded as UTF-8.
                        var login = ProtocolParser.ParseLoginMessage(1, f, 0);
                        var hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("secret"));
                        if (login.UserName != "admin" || !login.PasswordHash.SequenceEqual(hash))
                            return m_Replies.CreateErrorResponse(function, ErrorCodes.WrongLogin);
                        // version, max data size, rights, image guid
                        var data = new byte[20];
                        // 512 is written big-endian as 0x02 0x00, and the 16 bytes after the
                        // rights byte stay zero for the image guid.
                        data[0] = 3; data[1] = 512 >> 8; data[2] = 512 & 255; data[3] = 0xFF;
                        return Reply(function, data);
                    case ProtocolParser.SscpFuncReadVariablesDirectly:
                        var values = new List<byte>();
                        // The first data byte is skipped, and then each following 4-byte uid adds
                        // its 4-byte value, in request order. With len 9, the uids are at at+1 and
                        // at+5, and the reply holds 8 bytes.
                        for (int i = at + 1; i + 4 <= at + len; i += 4)
                            values.AddRange(Variables[BEConverter.GetUint32FromBuffer(f, i)]);
                        return Reply(function, values.ToArray());
                    case ProtocolParser.SscpFuncWriteVariablesDirectly:
                        // The layout is a count byte at at+1, then count uids, then count 4-byte
                        // values in the same order. With count 1, the uid is at at+2 and its value
                        // starts at at+6.
                        int count = f[at + 1];
                        int dataAt = at + 2 + 4 * count;
                        for (int i = 0; i < count; i++)
                        {
                            uint uid = BEConverter.GetUint32FromBuffer(f, at + 2 + 4 * i);
                            Array.Copy(f, dataAt, Variables[uid], 0, 4);
                            dataAt += 4;
                        }
                        return Reply(function, new byte[0]);
                    case ProtocolParser.SscpFuncInitiateDataSend:
                        // The name is length-prefixed at at, and the 4-byte big-endian file size
                        // follows it. A zero-filled array of that size replaces any earlier file
                        // of that name.
                        m_Upload = Encoding.UTF8.GetString(f, at + 1, f[at]);
                        Files[m_Upload] = new byte[BEConverter.GetUint32FromBuffer(f, at + 1 + f[at])];
                        return Reply(function, new byte[0]);
                    case ProtocolParser.SscpFuncSendDataChunk:
                        // Returning null makes Serve write nothing for this chunk, so the client
                        // gets no reply for it.
                        if (DropChunkReplies > 0) { DropChunkReplies--; return null; }
                        // Each chunk starts with its 4-byte offset. The reply confirms offset +
                        // data length: a chunk at 400 carrying 400 bytes confirms 800.
                        uint chunkAt = BEConverter.GetUint32FromBuffer(f, at);
                        Array.Copy(f, at + 4, Files[m_Upload], chunkAt, len - 4);
                        var confirmed = new byte[4];
                        BEConverter.SetUint32ToBuffer(confirmed, 0, chunkAt + (uint)(len - 4));
                        return Reply(function, confirmed);
                    case ProtocolParser.SscpFuncFinishDataSend:
                        var file = Files[m_Upload];
                        // The Modbus CRC of the whole assembled file must equal the big-endian
                        // word in the request; otherwise the request is refused with WriteFailed.
                        if (ModbusCrc.CalculateCrc(file, 0, file.Length) != BEConverter.GetUint16FromBuffer(f, at))
                            return m_Replies.CreateErrorResponse(function, ErrorCodes.WriteFailed);
                        return Reply(function, new byte[0]);
                    case ProtocolParser.SscpFuncInitiateDataReceive:
                        // An unknown name throws on this lookup. The 14-byte answer carries the
                        // size at byte 0 and the CRC at byte 12, and bytes 4 to 11 stay zero.
                        var download = Files[Encoding.UTF8.GetString(f, at + 1, f[at])];
                        m_Upload = Encoding.UTF8.GetString(f, at + 1, f[at]);
                        var properties = new byte[14];
                        BEConverter.SetUint32ToBuffer(properties, 0, (uint)download.Length);
                        BEConverter.SetUint16ToBuffer(properties, 12, ModbusCrc.CalculateCrc(download, 0, download.Length));
                        return Reply(function, properties);
                    case ProtocolParser.SscpFuncReceiveDataChunk:
                        var source = Files[m_Upload];
                        // Each reply starts with the requested offset and carries at most 400
                        // bytes. For a 1500-byte file, offsets 0, 400, 800 and 1200 give 400, 400,
                        // 400 and 300 bytes, and offset 1500 gives an empty chunk.
                        int from = (int)BEConverter.GetUint32FromBuffer(f, at);
                        int n = Math.Min(400, source.Length - from);
                        var chunk = new byte[4 + n];
                        BEConverter.SetUint32ToBuffer(chunk, 0, (uint)from);
                        Array.Copy(source, from, chunk, 4, n);
                        // The CRC sent at initiate was computed over the intact file, so an
                        // inverted byte makes the received data fail that CRC.
                        if (CorruptChunks && n > 0) chunk[4] ^= 0xFF;
                        return Reply(function, chunk);
                    case ProtocolParser.SscpFuncExecuteSystemCommand:
                        // The command is recorded before it is checked, so a refused
                        // AcceptNewImage also appears in SystemCommands. A request with no
                        // parameter byte is recorded with 0.
                        var command = (SystemCommand)f[at];
                        SystemCommands.Add(Tuple.Create(command, len > 1 ? f[at + 1] : (byte)0));
                        // a new image is accepted only once one has been uploaded
                        if (command == SystemCommand.AcceptNewImage)
                        {
                            // The refusal is NoSuchFile, and AcceptTime is only applied after the
                            // image file exists.
                            if (!Files.ContainsKey("/sys/sexm"))
                                return m_Replies.CreateErrorResponse(function, ErrorCodes.NoSuchFile);
                            Thread.Sleep(AcceptTime);
                        }
                        return Reply(function, new byte[0]);
                    case ProtocolParser.SscpFuncGetBasicInfo:
                        // version, serial (length 8), little endian, platform|device, runtime version (length 4), no tags
                        var info = new byte[25];
                        // Layout: version at byte 1, serial length 8 at byte 2 with the serial at
                        // bytes 3 to 10, the platform and device word at byte 12, runtime length 4
                        // at byte 16 with the runtime value at bytes 17 to 20, and zeros
                        // elsewhere.
                        info[1] = 1; info[2] = 8;
                        BEConverter.SetUint64ToBuffer(info, 3, (ulong)SerialNumber);
                        // The device number 3 is ORed into the low bits of the Linux platform id,
                        // and the client reports it as DeviceNumericId.
                        BEConverter.SetUint32ToBuffer(info, 12, (uint)PlatformId.Linux | 3);
                        info[16] = 4;
                        BEConverter.SetUint32ToBuffer(info, 17, 0x4C2A0005);
                        return Reply(function, info);
                    case ProtocolParser.SscpFuncTimeSetupExtended:
                        // The command byte is at at, the next byte is skipped, and the ticks
                        // follow as an 8-byte big-endian value.
                        TimeSetups.Add(Tuple.Create((TimeSetupCommand)f[at], (long)BEConverter.GetUint64FromBuffer(f, at + 2)));
                        return Reply(function, new byte[0]);
                    case ProtocolParser.SscpFuncDeleteFile:
                        // Removing a name that is not present leaves Files unchanged and still
                        // gets a success reply.
                        Files.Remove(Encoding.UTF8.GetString(f, at + 1, f[at]));
                        return Reply(function, new byte[0]);
                    case ProtocolParser.SscpFuncReadHistory:
                        // per uid asked for: uid, next offset (0: none left), count, then time, value length, value;
                        // as many records from the range as fit 400 bytes
                        HistoryRequests++;
                        // The byte at at is skipped, the range bounds are 8-byte times at at+1 and
                        // at+9, and from at+17 each 12-byte entry holds a uid, a skip count and a
                        // maximum count.
                        var historyFrom = BEConverter.GetDateTimeFromBuffer(f, at + 1);
                        var historyTo = BEConverter.GetDateTimeFromBuffer(f, at + 9);
                        var answer = new List<byte>();
                        for (int q = at + 17; q + 12 <= at + len; q += 12)
                        {
                            uint historyUid = BEConverter.GetUint32FromBuffer(f, q);
                            int skip = (int)BEConverter.GetUint32FromBuffer(f, q + 4), max = (int)BEConverter.GetUint32FromBuffer(f, q + 8);
                            // Both ends of the range are inclusive, and the request's skip count
                            // is applied after the range filter.
                            var inRange = History[historyUid].Where(r => r.Item1 >= historyFrom && r.Item1 <= historyTo).Skip(skip).ToList();
                            // Counts how many records fit in what is left of 400 bytes after this
                            // uid's 10-byte head, where each record takes 9 bytes plus the longest
                            // value. With 4-byte values and an empty answer, (400 - 0 - 10) / 13 =
                            // 30.
                            int room = (400 - answer.Count - 10) / (9 + inRange.Select(r => r.Item2.Length).DefaultIfEmpty(0).Max());
                            var taken = inRange.Take(Math.Min(max, room)).ToList();
                            var head = new byte[10];
                            BEConverter.SetUint32ToBuffer(head, 0, historyUid);
                            // If records remain, the next offset is skip + taken; otherwise it is
                            // 0. Seventy records in range with 30 taken give 30.
                            BEConverter.SetUint32ToBuffer(head, 4, taken.Count < inRange.Count ? (uint)(skip + taken.Count) : 0);
                            BEConverter.SetUint16ToBuffer(head, 8, (ushort)taken.Count);
                            answer.AddRange(head);
                            foreach (var record in taken)
                            {
                                var time = new byte[8];
                                BEConverter.SetDateTimeToBuffer(time, 0, record.Item1);
                                answer.AddRange(time);
                                // The value length is sent as a single byte.
                                answer.Add((byte)record.Item2.Length);
                                answer.AddRange(record.Item2);
                            }
                        }
                        return Reply(function, answer.ToArray());
                    case ProtocolParser.SscpFuncDriverCommand:
                        // The first 4 bytes are the channel id. The rest is copied out as the
                        // driver's frame, recorded, and passed to DriverCommand, whose bytes
                        // become the reply data.
                        uint channel = BEConverter.GetUint32FromBuffer(f, at);
                        var driverFrame = new byte[len - 4];
                        Array.Copy(f, at + 4, driverFrame, 0, driverFrame.Length);
                        DriverCommands.Add(Tuple.Create(channel, driverFrame));
                        return Reply(function, DriverCommand(channel, driverFrame));
                    default:
                        // Any other function gets an empty success reply.
                        return Reply(function, new byte[0]);
                }
            }

            /// <summary>
            /// Stopping the listener makes a pending AcceptTcpClient throw, and Serve's catch then
            /// ends the thread.
            /// </summary>
            public void Dispose() { m_Listener.Stop(); }
        }

        [Fact]
        public void Client_logs_in_writes_and_reads_variables_on_a_peer()
        {
            using (var peer = new SscpPeer())
            using (var client = new SharkTcpClient(512, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5)))
            {
                // Both uids are set before any request, because reads and writes only look up
                // existing entries.
                peer.Variables[7] = new byte[] { 0, 0, 0, 1 };
                peer.Variables[9] = new byte[] { 0, 0, 0, 2 };
                Assert.True(client.Connect(new TcpConnectionParameters("127.0.0.1", peer.Port, false, false)));
                Assert.True(client.LoginExtended(Slave, "admin", "secret", null));

                var v7 = new VariableDefinition(7, 0, 4);
                var v9 = new VariableDefinition(9, 0, 4);
                // Writes 42 as four big-endian bytes into uid 7's existing array on the peer.
                Assert.True(client.WriteVariablesDirectly(Slave, ValueTransferFlags.GetAllValues,
                    new[] { new RawHiLoValue(v7, new byte[] { 0, 0, 0, 42 }) }));
                Assert.Equal(new byte[] { 0, 0, 0, 42 }, peer.Variables[7]);

                Assert.True(client.ReadVariablesDirectly(Slave, ValueTransferFlags.GetAllValues, new[] { v7, v9 }, out _, out var values));
                // Values come back in request order: 42 from uid 7, then 2 from uid 9.
                Assert.Equal(new uint[] { 42, 2 }, values.Select(v => BEConverter.GetUint32FromBuffer(v.Data, 0)).ToArray());
                client.Logout(Slave);
            }
        }

        [Fact]
        public void A_file_goes_to_the_peer_in_chunks_and_comes_back()
        {
            using (var peer = new SscpPeer())
            using (var client = new SharkTcpClient(512, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5)))
            {
                client.Connect(new TcpConnectionParameters("127.0.0.1", peer.Port, false, false));
                Assert.True(client.LoginExtended(Slave, "admin", "secret", null));
                // 1500 bytes fill several chunks, so progress is reported more than once; each
                // value is i * 7 truncated to a byte.
                var content = Enumerable.Range(0, 1500).Select(i => (byte)(i * 7)).ToArray();
                var progress = new List<double>();
                client.OperationProgress += (sender, percent, userData) => progress.Add(percent);

                Assert.True(client.SendData(Slave, new System.IO.MemoryStream(content), "/sys/app", (uint)content.Length, DateTime.UtcNow, CancellationToken.None));
                Assert.Equal(content, peer.Files["/sys/app"]);
                Assert.True(progress.Count > 1);
                Assert.Equal(100.0, progress.Last());

                var back = new System.IO.MemoryStream();
                Assert.True(client.ReceiveData(Slave, "/sys/app", back));
                Assert.Equal(content, back.ToArray());

                // data spoilt on the way no longer fit the CRC the device announced
                peer.CorruptChunks = true;
                // Once CorruptChunks is set, the received data no longer match the CRC from the
                // initiate answer, and ReceiveData returns false.
                Assert.False(client.ReceiveData(Slave, "/sys/app", new System.IO.MemoryStream()));
            }
        }

        // The deploy's last step (340 DeployTask.UploadImageImpl) after uploading /sys/sexm: the
        // system command's longer timeout, then AcceptNewImageV3 with its flags in the parameter byte
        [Fact]
        public void Uploaded_image_is_accepted_with_the_flags_within_the_system_command_timeout()
        {
            using (var peer = new SscpPeer())
            using (var client = new SharkTcpClient(512, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(5)))
            {
                client.Connect(new TcpConnectionParameters("127.0.0.1", peer.Port, false, false));
                Assert.True(client.LoginExtended(Slave, "admin", "secret", null));
                // no image on the device yet: refused, as the deploy's catch reports it
                var refused = Assert.Throws<SscpErrorException>(() => client.AcceptNewImageV3(Slave, false, true, false, out _));
                Assert.Equal(ErrorCodes.NoSuchFile, refused.ErrorCode);

                var image = new byte[700];
                Assert.True(client.SendData(Slave, new System.IO.MemoryStream(image), "/sys/sexm", (uint)image.Length, DateTime.UtcNow, CancellationToken.None));
                // the device takes longer than the receive timeout to accept
                peer.AcceptTime = TimeSpan.FromSeconds(2);
                // AcceptTime of 2 seconds is longer than the client's 1-second timeout; this
                // longer timeout covers the wait for the accept.
                client.TimeoutForSystemCommandExecution = TimeSpan.FromSeconds(40);
                // The flags (true, false, true) reach the peer as 0x05, so by these assertions the
                // three flags take bits 0, 1 and 2.
                Assert.True(client.AcceptNewImageV3(Slave, true, false, true, out bool started));
                Assert.True(started);
                Assert.Equal(Tuple.Create(SystemCommand.AcceptNewImage, (byte)0x05), peer.SystemCommands.Last());
                Assert.Equal(Tuple.Create(SystemCommand.AcceptNewImage, (byte)0x02), peer.SystemCommands.First());
                client.Logout(Slave);
            }
        }

        // The requests the HW tools' controller operations (375's tasks behind the commands) send:
        // the controller's identification, its clock, a reboot without retain data (cold), the factory reset and a
        // file removed (the certificate store's delete), each reaching the peer as its SSCP request
        [Fact]
        public void Controller_operations_of_the_hw_tools_reach_the_peer()
        {
            using (var peer = new SscpPeer())
            using (var client = new SharkTcpClient(512, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5)))
            {
                client.Connect(new TcpConnectionParameters("127.0.0.1", peer.Port, false, false));
                Assert.True(client.LoginExtended(Slave, "admin", "secret", null));

                var info = client.GetBasicInfoSimple(Slave, -1, "admin", "secret");
                Assert.Equal(peer.SerialNumber, info.SerialNumber);
                Assert.Equal(PlatformId.Linux, info.PlatformId);
                // The device number is the 3 that the peer ORs into its platform word.
                Assert.Equal(3, info.DeviceNumericId);
                Assert.Equal("2.3.0105.5", info.RuntimeVersion.VersionString);

                var time = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
                client.SetPlcRtc(Slave, time, true);
                // Passing true sends SetUTC with the time's ticks, as the single recorded setup
                // shows.
                Assert.Equal(Tuple.Create(TimeSetupCommand.SetUTC, time.Ticks), peer.TimeSetups.Single());

                // With true, the reboot reaches the peer as ColdRestart, followed by the factory
                // reset, in that order.
                Assert.True(client.RebootPlc(Slave, true));
                Assert.True(client.ResetToFactoryDefaults(Slave));
                Assert.Equal(new[] { SystemCommand.ColdRestart, SystemCommand.ResetToFactoryDefaults }, peer.SystemCommands.Select(c => c.Item1).ToArray());

                // The file is created first, so its absence afterwards shows that the delete
                // request reached the peer.
                peer.Files["/certstore/usr_ca"] = new byte[10];
                Assert.True(client.DeleteFile(Slave, "/certstore/usr_ca"));
                Assert.False(peer.Files.ContainsKey("/certstore/usr_ca"));
            }
        }

        // The history download (330's DownloadHistoryImpl) reads a probe's history over the chosen time
        // range from the controller, request after request from the newest time read until the device has no more
        [Fact]
        public void History_over_a_time_range_comes_in_pieces_each_value_once()
        {
            using (var peer = new SscpPeer())
            using (var client = new SharkTcpClient(512, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5)))
            {
                var start = new DateTime(2024, 3, 1, 8, 0, 0, DateTimeKind.Utc);
                // One record per second with values 0, 0, 1, i, so each value reads as the
                // big-endian number 256 + i.
                peer.History[5] = Enumerable.Range(0, 100).Select(i => Tuple.Create(start.AddSeconds(i), new byte[] { 0, 0, 1, (byte)i })).ToList();
                client.Connect(new TcpConnectionParameters("127.0.0.1", peer.Port, false, false));
                Assert.True(client.LoginExtended(Slave, "admin", "secret", null));

                // Uid 5 matches the key of the peer's History.
                var probe = new HistoryVariableDefinition(5, 0, 100000);
                // ReadHistory fills this collection through ref and keeps what earlier calls read,
                // so after the loop it holds every piece.
                HistoryCollections history = null;
                var from = start.AddSeconds(10);
                // Seconds 10 to 79 hold 70 records, and 30 fit in an answer, so the pieces are 30,
                // 30 and 10. The third answer has next offset 0, which ends the loop after 3
                // requests. Starting again one tick after the newest time read keeps the last
                // record from being read twice.
                while (client.ReadHistory(Slave, from, start.AddSeconds(79), new[] { probe }, ref history) && history.NextOffsetMap[5] > 0)
                    from = history.MaximalTimeStamp[5] + TimeSpan.FromTicks(1);

                Assert.Equal(3, peer.HistoryRequests);
                Assert.Equal(Enumerable.Range(10, 70).Select(i => start.AddSeconds(i)), history.Keys.OrderBy(t => t));
                Assert.Equal(Enumerable.Range(10, 70).Select(i => 256 + i), history.OrderBy(r => r.Key).Select(r => (int)BEConverter.GetUint32FromBuffer(r.Value[5], 0)));
                Assert.Equal(start.AddSeconds(79), history.MaximalTimeStamp[5]);
            }
        }

        [Fact]
        public void Wrong_password_is_refused_by_the_peer()
        {
            using (var peer = new SscpPeer())
            using (var client = new SharkTcpClient(512, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5)))
            {
                client.Connect(new TcpConnectionParameters("127.0.0.1", peer.Port, false, false));
                // The MD5 of "wrong" does not match, so the peer answers WrongLogin and
                // LoginExtended returns false.
                Assert.False(client.LoginExtended(Slave, "admin", "wrong", null));
            }
        }

        [Fact]
        public void Login_message_carries_user_password_hash_and_proxy_and_an_error_answer_throws_its_code()
        {
            // With ModbusCrc16 the footer is 2 bytes, so the checksum covers len - 2 bytes and is
            // stored right after them.
            var parser = new ProtocolParser(512, new byte[] { Slave }, ProtocolParser.ChecksumType.ModbusCrc16);
            var buffer = new byte[256];
            int len = parser.CreateLoginMessage(buffer, 0, "admin", "secret", "proxy-1", ProtocolParser.ClientMaxVersionSupported);
            Assert.True(parser.CheckChecksum(buffer, 0, len - 2, len - 2));
            // Flipping one bit at byte 7, inside the data, makes the check fail. The bit is
            // flipped back before the message is parsed.
            buffer[7] ^= 1;
            Assert.False(parser.CheckChecksum(buffer, 0, len - 2, len - 2));
            buffer[7] ^= 1;

            var login = ProtocolParser.ParseLoginMessage(1, buffer, 0);
            Assert.Equal("admin", login.UserName);
            Assert.Equal(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("secret")), login.PasswordHash);
            Assert.Equal("proxy-1", login.ProxyId);
            // 512 is the data size the parser was constructed with.
            Assert.Equal(512, login.MaxClientDataSize);

            var error = parser.CreateErrorResponse(ProtocolParser.SscpFuncLogin, ErrorCodes.WrongLogin);
            // The error frame made by CreateErrorResponse makes ProcessLoginResponse throw
            // SscpErrorException with the same code.
            var e = Assert.Throws<SscpErrorException>(() => parser.ProcessLoginResponse(error, 0));
            Assert.Equal(ErrorCodes.WrongLogin, e.ErrorCode);
        }
    }
}
