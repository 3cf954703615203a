/*
 * Alarm channels for image format version 4 and later, each stored as its own image section with a
 * marker. The base class writes the name and the OEM parameter mapping. The SMTP and GSM
 * subclasses call the base first and then append their own fields, and their ReadContent follows
 * the same order. Construction with a section version below 4 throws. Byte layouts after the base
 * content match the legacy channel classes, except that the GSM channel always uses port parameter
 * layout 3 and has no separate flow control byte.
 */
using System;
using System.IO;
using System.Collections.Generic;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage
{
    public abstract class AlarmChannelV4p : ImageSection
    {
        private string m_Name = string.Empty;

        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        /// <summary>
        /// Readonly and created in the constructor, so each channel keeps one mapping bound to
        /// itself.
        /// </summary>
        private readonly OemParametersMapping m_ParametersMapping;

        public OemParametersMapping ParametersMapping
        {
            get { return m_ParametersMapping; }
        }
        
        /// <summary>
        /// The version check runs after the base constructor, so an unsupported version still
        /// throws before the mapping is created.
        /// </summary>
        protected AlarmChannelV4p(ImagePartBase parent, ulong sectionVersion, uint marker) : 
            base(parent, sectionVersion, marker)
        {
            // Minimum version supported
            if (sectionVersion < 4) throw new NotSupportedException("This class doesn't support version lower than 4");
            m_ParametersMapping = new OemParametersMapping(this);
        }

        /// <summary>
        /// Gets the channel kind
        /// </summary>
        internal abstract AlarmChannelKind GetChannelKind();

        protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
        {
            GenericBitConverter.WriteTerminatedString(this.Image.Endianness, m_Name, true, bw);

            // Read and write build identical info values, so the mapping is serialized and parsed
            // with the same layout.
            ImagePartSimpleInfo imagePartSimpleInfo = new ImagePartSimpleInfo(
                SectionCustomDataLikeVersion, 0, 1, false);
            m_ParametersMapping.Write(bw, imagePartSimpleInfo);
        }

        public override void ReadContent(BinaryReader br, uint sectionLength, bool strippedImage)
        {
            m_Name = GenericBitConverter.ReadTerminatedString(this.Image.Endianness, true, br);

            ImagePartSimpleInfo imagePartSimpleInfo = new ImagePartSimpleInfo(
                SectionCustomDataLikeVersion, 0, 1, false);
            m_ParametersMapping.Read(br, imagePartSimpleInfo);
        }
    }

    public class AlarmSmtpChannelV4p : AlarmChannelV4p
    {
        /// <summary>
        /// These auto-properties start out null, and they are all passed straight to the string and
        /// integer writers.
        /// </summary>
        public string Host { get; set; }

        public UInt16 Port { get; set; }

        public bool UseAuth { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public bool UseSsl { get; set; }

        public bool CertificateValidation { get; set; }

        /// <summary>
        /// The marker passed here is the same value that AlarmChannelsCreator maps back to this
        /// class when reading.
        /// </summary>
        public AlarmSmtpChannelV4p(AlarmsSectionV4p alarmsSection, ulong sectionVersion) :
            base(alarmsSection, sectionVersion, 0x41535450)
        {}

        internal override AlarmChannelKind GetChannelKind()
        {
            return AlarmChannelKind.Smtp;
        }

        protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
        {
            base.WriteContent(bw, uidMapper);

            GenericBitConverter.WriteTerminatedString(this.Image.Endianness, Host, false, bw);
            GenericBitConverter.WriteUInt16(this.Image.Endianness, Port, bw);
            // Uses the same bit layout as the legacy SMTP channel: 1 for authentication, 2 for
            // SSL, 4 for certificate validation.
            byte flags = (byte)0;
            if (UseAuth) flags |= 1;
            if (UseSsl) flags |= 2;
            if (CertificateValidation) flags |= 4;
            GenericBitConverter.WriteUInt8(this.Image.Endianness, flags, bw);
            GenericBitConverter.WriteTerminatedString(this.Image.Endianness, Username, false, bw);
            GenericBitConverter.WriteTerminatedString(this.Image.Endianness, Password, false, bw);
        }

        public override void ReadContent(BinaryReader br, uint sectionLength, bool strippedImage)
        {
            base.ReadContent(br, sectionLength, strippedImage);

            Host = GenericBitConverter.ReadTerminatedString(this.Image.Endianness, false, br);
            Port = GenericBitConverter.ReadUInt16(this.Image.Endianness, br);
            byte flags = GenericBitConverter.ReadUInt8(this.Image.Endianness, br);
            UseAuth = (flags & 1) == 1;
            UseSsl = (flags & 2) == 2;
            CertificateValidation = (flags & 4) == 4;
            Username = GenericBitConverter.ReadTerminatedString(this.Image.Endianness, false, br);
            Password = GenericBitConverter.ReadTerminatedString(this.Image.Endianness, false, br);
        }
    }

    public class AlarmGsmChannelV4p : AlarmChannelV4p
    {
        /// <summary>
        /// Has no setter. ReadContent clears this list and refills it.
        /// </summary>
        private List<AlarmChannelGsmCommand> m_Commands 
            = new List<AlarmChannelGsmCommand>();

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
        /// Not set by the constructor, unlike the legacy GSM channel. ReadContent calls Read on the
        /// current value, and WriteContent writes whatever value is assigned here.
        /// </summary>
        private SerialPortParameters m_PortParameters;

        public SerialPortParameters PortParameters
        {
            get { return m_PortParameters; }
            set { m_PortParameters = value; }
        }


        public AlarmGsmChannelV4p(AlarmsSectionV4p alarmsSection, ulong sectionVersion) :
            base(alarmsSection, sectionVersion, 0x4147534D)
        { }

        internal override AlarmChannelKind GetChannelKind()
        {
            return AlarmChannelKind.Gsm;
        }

        protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
        {
            base.WriteContent(bw, uidMapper);
            // Every accepted version uses layout 3: the version 4 branch assigns the same value as
            // the default.
            uint portParametersvVersion = 3;
            if (SectionCustomDataLikeVersion == 4)
            {
                portParametersvVersion = 3;
            }
            m_PortParameters.Write(this.Image.Endianness, bw, portParametersvVersion);
            // As in the legacy channel, a null PIN becomes an empty string, the count is truncated
            // to 16 bits, and escape texts are converted to control characters on write only.
            GenericBitConverter.WriteTerminatedString(this.Image.Endianness, m_PinCode != null ? m_PinCode : "", false, bw);
            if (m_Commands != null)
            {
                ushort count = (ushort)m_Commands.Count;
                GenericBitConverter.WriteUInt16(this.Image.Endianness, count, bw);
                for (int i = 0; i < count; i++)
                {
                    GenericBitConverter.WriteUInt8(this.Image.Endianness, (byte)m_Commands[i].Type, bw);
                    GenericBitConverter.WriteUInt8(this.Image.Endianness, (byte)m_Commands[i].Order, bw);

                    string toWrite = m_Commands[i].Command != null ? m_Commands[i].Command : "";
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
                GenericBitConverter.WriteUInt16(this.Image.Endianness, 0, bw);
            }
        }

        public override void ReadContent(BinaryReader br, uint sectionLength, bool strippedImage)
        {
            base.ReadContent(br, sectionLength, strippedImage);
            uint portParametersvVersion = 3;
            if (SectionCustomDataLikeVersion == 4)
            {
                portParametersvVersion = 3;
            }
            // Reads the port parameters in place with the same fixed layout 3 used by
            // WriteContent.
            m_PortParameters.Read(this.Image.Endianness, br, portParametersvVersion);
            m_PinCode = GenericBitConverter.ReadTerminatedString(this.Image.Endianness, false, br);

            // The count is always consumed. The rows then replace the current list contents.
            ushort commandCount = GenericBitConverter.ReadUInt16(this.Image.Endianness, br);
            if (m_Commands != null)
            {
                m_Commands.Clear();
                for (int i = 0; i < commandCount; i++)
                {
                    AlarmChannelGsmCommand cmd = new AlarmChannelGsmCommand();
                    cmd.Type = (AlarmGsmChannelCommandType)GenericBitConverter.ReadUInt8(this.Image.Endianness, br);
                    cmd.Order = (int)GenericBitConverter.ReadUInt8(this.Image.Endianness, br);
                    cmd.Command = GenericBitConverter.ReadTerminatedString(this.Image.Endianness, false, br);
                    cmd.ExpectedResponse = GenericBitConverter.ReadTerminatedString(this.Image.Endianness, false, br);
                    m_Commands.Add(cmd);
                }
            }
        }
    }
}
