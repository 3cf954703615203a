/*
 * Serializes alarm notification channels for image format versions up to 3. The abstract base
 * writes a header of name and kind code. The static reader reads that header back and uses the
 * kind code to build an SMTP or GSM subclass, which then reads the rest of its own record. Each
 * subclass writes its fields after the base header and reads them in the same order, so a
 * subclass's Write and Read must change together. The GSM channel picks the serial port parameter
 * layout from the version and, below version 3, stores flow control in an extra byte.
 */
using System;
using System.IO;
using System.Collections.Generic;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage
{
    /// <summary>
    /// One row of a GSM channel's command list. Type and Order are stored as single bytes, so only
    /// values 0 to 255 survive a write and read; for example an Order of 300 is written as 44.
    /// </summary>
    public class AlarmChannelGsmCommand
    {
        public AlarmGsmChannelCommandType Type;
        public int Order;
        public string Command;
        public string ExpectedResponse;
    }

    [Obsolete("Use AlarmChannelV4p class and derived classes instead.")]
    public abstract class AlarmChannel : ImagePartBase
    {
        /// <summary>
        /// Written with the terminated-string flag set to true, while every subclass string uses
        /// false.
        /// </summary>
        private string m_Name = string.Empty;

        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        /// <summary>
        /// Created once in the constructor and bound to this channel. There is no setter, so the
        /// same instance stays for the channel's lifetime.
        /// </summary>
        private OemParametersMapping m_ParametersMapping;

        public OemParametersMapping ParametersMapping
        {
            get { return m_ParametersMapping; }
        }

        public AlarmChannel(SharkExecutableImage image, string name) : base(image)
        {
            m_Name = name;
            m_ParametersMapping = new OemParametersMapping(this);
        }

        /// <summary>
        /// Gets the channel kind
        /// </summary>
        internal abstract AlarmChannelKind GetChannelKind();

        /// <summary>
        /// Called at writing time
        /// </summary>
        /// <param name="bw"></param>
        /// <param name="Version"></param>
        internal virtual void Write(BinaryWriter bw, UidMapper uidMapper, ulong version)
        {
            // Maximum version supported
            if (version > 3) throw new NotSupportedException("This class doesn't support version greater than 3");

            // Shared header for every kind: the name, then the kind as a 32-bit value.
            // ReadFromStream consumes both fields before it creates the subclass, so a subclass
            // Read starts directly at its own fields.
            GenericBitConverter.WriteTerminatedString(this.Image.Endianness, m_Name, true, bw);
            GenericBitConverter.WriteUInt32(this.Image.Endianness, (uint)GetChannelKind(), bw);
        }

        /// <summary>
        /// Read the channel from a binary reader
        /// </summary>
        /// <param name="bw"></param>
        /// <param name="Version"></param>
        internal static AlarmChannel ReadFromStream(Endianness endianness, SharkExecutableImage image, BinaryReader br, ulong version)
        {
            // The kind code alone decides the subclass. Any other kind returns null without
            // calling Read, and AlarmsSection.ReadContent drops null results.
            string name = GenericBitConverter.ReadTerminatedString(endianness, true, br);
            AlarmChannelKind channelKind = (AlarmChannelKind)GenericBitConverter.ReadUInt32(endianness, br);
            AlarmChannel ret = null;
            switch(channelKind)
            {
                case AlarmChannelKind.Smtp:
                    ret = new AlarmSmtpChannel(image, name);
                    break;
                case AlarmChannelKind.Gsm:
                    ret = new AlarmGsmChannel(image, name);
                    break;
            }

            if (ret != null)
            {
                // Runs after construction, so the constructor defaults of the subclass are
                // overwritten by the stored values.
                ret.Read(br, version);
            }

            return ret;
        }

        /// <summary>
        /// Do the reading
        /// </summary>
        /// <param name="br"></param>
        /// <param name="version"></param>
        internal abstract void Read(BinaryReader br, ulong version);
    }

    [Obsolete("Use AlarmSmtpChannelV4p class instead.")]
    public class AlarmSmtpChannel : AlarmChannel
    {
        /// <summary>
        /// Filled by the full constructor or by Read. They are serialized in the order host, port,
        /// flags byte, username, password.
        /// </summary>
        private string m_Host;
        private ushort m_Port;
        private bool m_UseAuth;
        private string m_Username;
        private string m_Password;
        private bool m_UseSsl;
        private bool m_CertificateValidation;

        /// <summary>
        /// Used by ReadFromStream. It starts with port 25, empty strings and all options off, and
        /// Read then replaces every one of these.
        /// </summary>
        public AlarmSmtpChannel(SharkExecutableImage image, string name) : 
            this(image, name, "", 25, false, "", "", false, false)
        {}

        public AlarmSmtpChannel(SharkExecutableImage image, string name, string host, UInt16 port, 
            bool useAuth, string username, string password,
            bool useSsl, bool certificateValidation) : 
            base(image, name)
        {
            m_Host = host;
            m_Port = port;
            m_UseAuth = useAuth;
            m_Username = username;
            m_Password = password;
            m_UseSsl = useSsl;
            m_CertificateValidation = certificateValidation;
        }

        internal override AlarmChannelKind GetChannelKind()
        {
            return AlarmChannelKind.Smtp;
        }

        internal override void Write(BinaryWriter bw, UidMapper uidMapper, ulong version)
        {
            base.Write(bw, uidMapper, version);
            GenericBitConverter.WriteTerminatedString(this.Image.Endianness, m_Host, false, bw);
            GenericBitConverter.WriteUInt16(this.Image.Endianness, m_Port, bw);
            // Packs the three options into one byte: bit 0 for authentication, bit 1 for SSL, bit
            // 2 for certificate validation. For example, authentication plus certificate
            // validation gives 1 | 4 = 5.
            byte flags = (byte)0;
            if (m_UseAuth) flags |= 1;
            if (m_UseSsl) flags |= 2;
            if (m_CertificateValidation) flags |= 4;
            GenericBitConverter.WriteUInt8(this.Image.Endianness, flags, bw);
            GenericBitConverter.WriteTerminatedString(this.Image.Endianness, m_Username, false, bw);
            GenericBitConverter.WriteTerminatedString(this.Image.Endianness, m_Password, false, bw);
        }

        internal override void Read(BinaryReader br, ulong version)
        {
            m_Host = GenericBitConverter.ReadTerminatedString(this.Image.Endianness, false, br);
            m_Port = GenericBitConverter.ReadUInt16(this.Image.Endianness, br);
            byte flags = GenericBitConverter.ReadUInt8(this.Image.Endianness, br);
            // Tests each bit on its own, and any other bits are ignored. A stored 5 gives UseAuth
            // true, UseSsl false and CertificateValidation true.
            m_UseAuth = (flags & 1) == 1;
            m_UseSsl = (flags & 2) == 2;
            m_CertificateValidation = (flags & 4) == 4;
            m_Username = GenericBitConverter.ReadTerminatedString(this.Image.Endianness, false, br); 
            m_Password = GenericBitConverter.ReadTerminatedString(this.Image.Endianness, false, br); 
        }
    }

    [Obsolete("Use AlarmGsmChannelV4p class instead.")]
    public class AlarmGsmChannel : AlarmChannel
    {
        /// <summary>
        /// Built by the constructor with 8 data bits. Read fills the existing value in place.
        /// </summary>
        private SerialPortParameters m_PortParameters;

        /// <summary>
        /// Has no setter, so the list instance is never replaced. Read clears it and refills it.
        /// </summary>
        private List<AlarmChannelGsmCommand> m_Commands = new List<AlarmChannelGsmCommand>();

        public List<AlarmChannelGsmCommand> Commands
        {
            get { return m_Commands; }
        }

        private string m_PinCode = "";

        public string PinCode
        {
            get { return m_PinCode; }
            set { m_PinCode = value; }
        }

        /// <summary>
        /// Used by ReadFromStream. The defaults are port 1, 9600 baud, no parity, one stop bit,
        /// mode DontChange and no flow control.
        /// </summary>
        public AlarmGsmChannel(SharkExecutableImage image, string name) : 
            this(image, name, 1, 9600, Parity.None, StopBits.One, SerialPortMode.DontChange, SerialPortFlowControl.None)
        {}

        [Obsolete("Use new constructor with FlowControl parameter")]
        public AlarmGsmChannel(SharkExecutableImage image, string name, 
            UInt16 portNumber, UInt32 baudRate, Parity parity, StopBits stopBits) :
            this(image, name, portNumber, baudRate, parity, stopBits, SerialPortMode.DontChange, SerialPortFlowControl.None)
        {}

        [Obsolete("Use new constructor with FlowControl parameter")]
        public AlarmGsmChannel(SharkExecutableImage image, string name,
            UInt16 portNumber, UInt32 baudRate, Parity parity, StopBits stopBits, SerialPortMode mode) :
            this(image, name, portNumber, baudRate, parity, stopBits, mode, SerialPortFlowControl.None)
        { }

        public AlarmGsmChannel(SharkExecutableImage image, string name, 
            UInt16 portNumber, UInt32 baudRate, Parity parity, StopBits stopBits, SerialPortMode mode, SerialPortFlowControl flowControl) : 
            base(image, name)
        {
            m_PortParameters = new SerialPortParameters(
                portNumber, baudRate, 8, 
                parity, stopBits, mode, flowControl);
        }

        internal override AlarmChannelKind GetChannelKind()
        {
            return AlarmChannelKind.Gsm;
        }

        internal override void Write(BinaryWriter bw, UidMapper uidMapper, ulong version)
        {
            base.Write(bw, uidMapper, version);
            // Versions 1, 2 and 3 each pick the layout with the same number, and any other value
            // keeps layout 1. Because base.Write has already thrown for versions above 3, only
            // version 0 reaches the default branch here.
            uint portParametersvVersion = 1;
            switch (version)
            {
                default:
                    break;
                case 1:
                    portParametersvVersion = 1;
                    break;
                case 2:
                    portParametersvVersion = 2;
                    break;
                case 3:
                    portParametersvVersion = 3;
                    break;
            }
            m_PortParameters.Write(this.Image.Endianness, bw, portParametersvVersion);
            // Below version 3, flow control follows the port parameters as its own byte, and Read
            // restores it from the same place. From version 3 no separate byte is written.
            if (version < 3)
            {
                GenericBitConverter.WriteUInt8(this.Image.Endianness, (byte)m_PortParameters.FlowControl, bw);
            }
            // A null PIN is written as an empty string.
            GenericBitConverter.WriteTerminatedString(this.Image.Endianness, m_PinCode != null ? m_PinCode : "", false, bw);
            if (m_Commands != null)
            {
                // The count is cast to 16 bits and the loop uses that same truncated count, so the
                // header and the rows always agree. For example, 70000 commands gives a count of
                // 4464, and only the first 4464 rows are written.
                ushort count = (ushort)m_Commands.Count;
                GenericBitConverter.WriteUInt16(this.Image.Endianness, count, bw);
                for (int i = 0; i < count; i++)
                {
                    GenericBitConverter.WriteUInt8(this.Image.Endianness, (byte)m_Commands[i].Type, bw);
                    GenericBitConverter.WriteUInt8(this.Image.Endianness, (byte)m_Commands[i].Order, bw);

                    string toWrite = m_Commands[i].Command != null ? m_Commands[i].Command : "";
                    // Turns the two-character texts backslash-n, backslash-r and backslash-t into
                    // real newline, carriage return and tab characters. Read does not turn them
                    // back, so after a round trip the strings hold the control characters
                    // themselves.
                    toWrite = toWrite.Replace("\\n", "\n");
                    toWrite = toWrite.Replace("\\r", "\r");
                    toWrite = toWrite.Replace("\\t", "\t");
                    GenericBitConverter.WriteTerminatedString(this.Image.Endianness, toWrite, false, bw);

                    toWrite = m_Commands[i].ExpectedResponse != null ? m_Commands[i].ExpectedResponse : "";
                    toWrite = toWrite.Replace("\\n", "\n");
                    toWrite = toWrite.Replace("\\r", "\r");
                    toWrite = toWrite.Replace("\\t", "\t");
                    GenericBitConverter.WriteTerminatedString(this.Image.Endianness, toWrite, false, bw);
                }
            }
            else
            {
                // A null list is written as an empty one, so readers always find a count.
                GenericBitConverter.WriteUInt16(this.Image.Endianness, 0, bw);
            }
        }

        internal override void Read(BinaryReader br, ulong version)
        {
            // Has the same version-to-layout mapping as Write but no version guard. A version
            // above 3 falls to the default and uses layout 1.
            uint portParametersvVersion = 1;
            switch (version)
            {
                default:
                    break;
                case 1:
                    portParametersvVersion = 1;
                    break;
                case 2:
                    portParametersvVersion = 2;
                    break;
                case 3:
                    portParametersvVersion = 3;
                    break;
            }
            m_PortParameters.Read(this.Image.Endianness, br, portParametersvVersion);
            // Mirrors Write: below version 3 the flow control byte follows the port parameters.
            if (version < 3)
            {
                m_PortParameters.FlowControl = (SerialPortFlowControl)GenericBitConverter.ReadUInt8(this.Image.Endianness, br);
            }

            this.m_PinCode = GenericBitConverter.ReadTerminatedString(this.Image.Endianness, false, br);

            // The count is read before the list check, so the 16-bit field is always consumed.
            ushort commandCount = GenericBitConverter.ReadUInt16(this.Image.Endianness, br);
            if (m_Commands != null)
            {
                m_Commands.Clear();
                for (int i = 0; i < commandCount; i++)
                {
                    AlarmChannelGsmCommand cmd = new AlarmChannelGsmCommand();
                    cmd.Type = (AlarmGsmChannelCommandType)GenericBitConverter.ReadUInt8(this.Image.Endianness, br);
                    // Order is widened from the stored byte, so it always comes back in the range
                    // 0 to 255.
                    cmd.Order = (int)GenericBitConverter.ReadUInt8(this.Image.Endianness, br);
                    cmd.Command = GenericBitConverter.ReadTerminatedString(this.Image.Endianness, false, br);
                    cmd.ExpectedResponse = GenericBitConverter.ReadTerminatedString(this.Image.Endianness, false, br);
                    m_Commands.Add(cmd);
                }
            }
        }
    }
}
