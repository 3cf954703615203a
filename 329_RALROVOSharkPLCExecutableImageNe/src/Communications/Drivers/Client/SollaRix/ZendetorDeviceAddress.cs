/*
 * Holds one device's connection settings for the SollaRix client driver and moves them to and from
 * the binary executable image. Write emits the base DeviceAddress data, then the vendor id and the
 * two password strings, then ten IP and ARP lookup fields, but those ten only for section version
 * 2 or later. Read consumes the same sequence in the same order. After the binary read, any value
 * found in the image's OEM storage under one of the thirteen parameter keys replaces the value
 * just read, so OEM data takes precedence over the stream.
 */
using RALROVO.Core.Platforms;
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage.Net.SollaRix.Communications.Drivers.Client.SollaRix
{
    /// <summary>
    /// The device address of the SollaRix client driver.
    /// </summary>
    public class ZendetorDeviceAddress : DeviceAddress
    {
        /// <summary>
        /// Keys into the image's OEM storage, consecutive from 8192 to 8204. Read casts each one to
        /// OemParam and looks it up with ParametersMapping, one key per property and in the same
        /// order as the properties below. Changing a value makes Read look up a different OEM
        /// entry.
        /// </summary>
        private const int Param_NetSollaRix_DeviceAddress_VendorId = 8192;
        private const int Param_NetSollaRix_DeviceAddress_DevicePassword = 8193;
        private const int Param_NetSollaRix_DeviceAddress_UserPassword = 8194;
        private const int Param_NetSollaRix_DeviceAddress_LookForIpByMac = 8195;
        private const int Param_NetSollaRix_DeviceAddress_IpAddresses = 8196;
        private const int Param_NetSollaRix_DeviceAddress_PingTimeoutMs = 8197;
        private const int Param_NetSollaRix_DeviceAddress_ScanDetectionTimeout = 8198;
        private const int Param_NetSollaRix_DeviceAddress_DeviceMacAddress = 8199;
        private const int Param_NetSollaRix_DeviceAddress_ArpFileHwAddressHeaderName = 8200;
        private const int Param_NetSollaRix_DeviceAddress_ArpFileHwAddressLength = 8201;
        private const int Param_NetSollaRix_DeviceAddress_ArpFileIpAddressHeaderName = 8202;
        private const int Param_NetSollaRix_DeviceAddress_ArpFileIpAddressLength = 8203;
        private const int Param_NetSollaRix_DeviceAddress_ArpFileName = 8204;

        /// <summary>
        /// These three properties exist in every section version and are serialized as terminated
        /// strings right after the base data.
        /// </summary>
        public string VendorId { get; set; } 
        public string DevicePassword { get; set; }
        public string UserPassword { get; set;} 
        /// <summary>
        /// Serialized only when SectionVersion is 2 or later. For older sections these keep
        /// whatever the instance held before Read, unless OEM storage supplies them.
        /// </summary>
        public bool LookForIpByMac { get; set; }
        public string IpAddresses { get; set; }
        public int PingTimeoutMs {  get; set; }
        public int ScanDetectionTimeout { get; set; }
        public string DeviceMacAddress {  get; set; }
        public string ArpFileHwAddressHeaderName { get; set; }
        /// <summary>
        /// The int properties are written and read as Int32 in the image's endianness.
        /// </summary>
        public int ArpFileHwAddressLength { get; set; }
        public string ArpFileIpAddressHeaderName {  get; set; }
        public int ArpFileIpAddressLength {  get; set; }
        public string ArpFileName { get; set; }

        #region Constructors

        /// <summary>
        /// Constructs this instance.
        /// Forwards the driver to the DeviceAddress to be initialized. 
        /// </summary>
        /// <param name="driver">The parent driver instance.</param>
        /// <param name="vendorId">See <see cref="VendorId"/></param>
        /// <param name="devicePassword">See <see cref="DevicePassword"/></param>
        /// <param name="userPassword">See <see cref="UserPassword"/></param>
        /// <param name="lookForIpByMac">See <see cref="LookForIpByMac"/></param>
        /// <param name="ipAddresses">See <see cref="IpAddresses"/></param>
        /// <param name="pingTimeoutMs">See <see cref="PingTimeoutMs"/></param>
        /// <param name="scanDetectionTimeout">See <see cref="ScanDetectionTimeout"/></param>
        /// <param name="deviceMacAddress">See <see cref="DeviceMacAddress"/></param>
        /// <param name="arpFileHwAddressHeaderName">See <see cref="ArpFileHwAddressHeaderName"/></param>
        /// <param name="arpFileHwAddressLength">See <see cref="ArpFileHwAddressLength"/></param>
        /// <param name="arpFileIpAddressHeaderName">See <see cref="ArpFileIpAddressHeaderName"/></param>
        /// <param name="arpFileIpAddressLength">See <see cref="ArpFileIpAddressLength"/></param>
        /// <param name="arpFileName">See <see cref="ArpFileName"/></param>
        public ZendetorDeviceAddress(
            IntegrationDriverSection driver,
            string vendorId,
            string devicePassword,
            string userPassword,
            bool lookForIpByMac,
            string ipAddresses,
            int pingTimeoutMs,
            int scanDetectionTimeout,
            string deviceMacAddress,
            string arpFileHwAddressHeaderName,
            int arpFileHwAddressLength,
            string arpFileIpAddressHeaderName,
            int arpFileIpAddressLength,
            string arpFileName) :
            base(driver)
        {
            // Plain assignments with no validation. The section factory creates instances with a
            // null driver, empty strings, false and zeros, and Read fills them in afterwards.
            VendorId = vendorId;
            DevicePassword = devicePassword;
            UserPassword = userPassword;
            LookForIpByMac = lookForIpByMac;
            IpAddresses = ipAddresses;
            PingTimeoutMs = pingTimeoutMs;
            ScanDetectionTimeout = scanDetectionTimeout;
            DeviceMacAddress = deviceMacAddress;
            ArpFileHwAddressHeaderName = arpFileHwAddressHeaderName;
            ArpFileHwAddressLength = arpFileHwAddressLength;
            ArpFileIpAddressHeaderName = arpFileIpAddressHeaderName;
            ArpFileIpAddressLength = arpFileIpAddressLength;
            ArpFileName = arpFileName;
        }

        #endregion

        #region ImagePartBase overrides

        /// <summary>
        /// Writes the section content to the BinaryWriter.
        /// Called by the share frame.
        /// </summary>
        /// <param name="bw">The destination BinaryWriter.</param>
        /// <param name="partInfo">Provides a few info about the part.</param>
        public override void Write(BinaryWriter bw, ImagePartSimpleInfo partInfo)
        {
            // Example: SectionVersion 1 gives false, so only the three strings follow the base
            // data. SectionVersion 2 or higher gives true, and all thirteen fields are written.
            // Read computes the same flag, so both sides agree on the layout for a given version.
            bool existsIpParams = partInfo.SectionVersion >= 2;
            
            // Base data must come first because Read calls base.Read before its own fields. The
            // stream is positional and has no field tags.
            base.Write(bw, partInfo);

            // These three strings are written unconditionally and must stay in this order to match
            // Read.
            GenericBitConverter.WriteTerminatedString(Image.Endianness, VendorId, true, bw);
            GenericBitConverter.WriteTerminatedString(Image.Endianness, DevicePassword, true, bw);
            GenericBitConverter.WriteTerminatedString(Image.Endianness, UserPassword, true, bw);

            // The order of the ten fields below is the binary layout. Inserting, removing or
            // reordering one here without doing the same in Read shifts every later field.
            if (existsIpParams)
            {
                // A bool and four Int32 values are interleaved with strings, all using the image's
                // endianness.
                GenericBitConverter.WriteBool(Image.Endianness, LookForIpByMac, bw);
                GenericBitConverter.WriteTerminatedString(Image.Endianness, IpAddresses, true, bw);
                GenericBitConverter.WriteInt32(Image.Endianness, PingTimeoutMs, bw);
                GenericBitConverter.WriteInt32(Image.Endianness, ScanDetectionTimeout, bw);
                GenericBitConverter.WriteTerminatedString(Image.Endianness, DeviceMacAddress, true, bw);
                GenericBitConverter.WriteTerminatedString(Image.Endianness, ArpFileHwAddressHeaderName, true, bw);
                GenericBitConverter.WriteInt32(Image.Endianness, ArpFileHwAddressLength, bw);
                GenericBitConverter.WriteTerminatedString(Image.Endianness, ArpFileIpAddressHeaderName, true, bw);
                GenericBitConverter.WriteInt32(Image.Endianness, ArpFileIpAddressLength, bw);
                GenericBitConverter.WriteTerminatedString(Image.Endianness, ArpFileName, true, bw);
            }
        }
        /// <summary>
        /// Reads the section content to the BinaryReader.
        /// Called by the share frame.
        /// </summary>
        /// <param name="br">The source BinaryReader.</param>
        /// <param name="partInfo">Provides a few info about the part.</param>
        public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            // Same version test as Write. A version 1 stream ends after UserPassword, so reading
            // the extra fields would consume bytes that belong to whatever follows.
            bool existsIpParams = partInfo.SectionVersion >= 2;

            // Consumes the base DeviceAddress data, leaving the stream positioned at VendorId.
            base.Read(br, partInfo);

            VendorId = GenericBitConverter.ReadTerminatedString(Image.Endianness, true, br);
            DevicePassword = GenericBitConverter.ReadTerminatedString(Image.Endianness, true, br);
            UserPassword = GenericBitConverter.ReadTerminatedString(Image.Endianness, true, br);

            if (existsIpParams)
            {
                // Reads follow exactly the sequence written by Write.
                LookForIpByMac = GenericBitConverter.ReadBool(Image.Endianness, br);
                IpAddresses = GenericBitConverter.ReadTerminatedString(Image.Endianness, true, br);
                PingTimeoutMs = GenericBitConverter.ReadInt32(Image.Endianness, br);
                ScanDetectionTimeout = GenericBitConverter.ReadInt32(Image.Endianness, br);
                DeviceMacAddress = GenericBitConverter.ReadTerminatedString(Image.Endianness, true, br);
                ArpFileHwAddressHeaderName = GenericBitConverter.ReadTerminatedString(Image.Endianness, true, br);
                ArpFileHwAddressLength = GenericBitConverter.ReadInt32(Image.Endianness, br);
                ArpFileIpAddressHeaderName = GenericBitConverter.ReadTerminatedString(Image.Endianness, true, br);
                ArpFileIpAddressLength = GenericBitConverter.ReadInt32(Image.Endianness, br);
                ArpFileName = GenericBitConverter.ReadTerminatedString(Image.Endianness, true, br);
            }

            // OEM overrides run after the stream is fully read, so a found entry replaces the
            // stream value. With no OEM storage the stream values stand. The overrides are applied
            // regardless of SectionVersion, so a version 1 image can still obtain IP and ARP
            // settings here.
            if (Image.OemStorage != null)
            {
                // When GetData returns false the property is left untouched. The out value is
                // assigned to the property only when the call returns true.
                if (Image.OemStorage.GetData<string>((OemParam)Param_NetSollaRix_DeviceAddress_VendorId, ParametersMapping, out string vendorId))
                {
                    VendorId = vendorId;
                }
                
                if (Image.OemStorage.GetData<string>((OemParam)Param_NetSollaRix_DeviceAddress_DevicePassword, ParametersMapping, out string devicePassword))
                {
                    DevicePassword = devicePassword;
                }
                
                if (Image.OemStorage.GetData<string>((OemParam)Param_NetSollaRix_DeviceAddress_UserPassword, ParametersMapping, out string userPassword))
                {
                    UserPassword = userPassword;
                }
                
                // The generic argument of each lookup matches the property type: bool here, and
                // int for the timeout and length keys.
                if (Image.OemStorage.GetData<bool>((OemParam)Param_NetSollaRix_DeviceAddress_LookForIpByMac, ParametersMapping, out bool lookForIpByMac))
                {
                    LookForIpByMac = lookForIpByMac;
                }
                
                if (Image.OemStorage.GetData<string>((OemParam)Param_NetSollaRix_DeviceAddress_IpAddresses, ParametersMapping, out string ipAddresses))
                {
                    IpAddresses = ipAddresses;
                }
                
                if (Image.OemStorage.GetData<int>((OemParam)Param_NetSollaRix_DeviceAddress_PingTimeoutMs, ParametersMapping, out int pingTimeoutMs))
                {
                    PingTimeoutMs = pingTimeoutMs;
                }

                if (Image.OemStorage.GetData<int>((OemParam)Param_NetSollaRix_DeviceAddress_ScanDetectionTimeout, ParametersMapping, out int scanDetectionTimeout))
                {
                    ScanDetectionTimeout = scanDetectionTimeout;
                }
                
                if (Image.OemStorage.GetData<string>((OemParam)Param_NetSollaRix_DeviceAddress_DeviceMacAddress, ParametersMapping, out string deviceMacAddress))
                {
                    DeviceMacAddress = deviceMacAddress;
                }
                
                if (Image.OemStorage.GetData<string>((OemParam)Param_NetSollaRix_DeviceAddress_ArpFileHwAddressHeaderName, ParametersMapping, out string arpFileHwAddressHeaderName))
                {
                    ArpFileHwAddressHeaderName = arpFileHwAddressHeaderName;
                }
                
                if (Image.OemStorage.GetData<int>((OemParam)Param_NetSollaRix_DeviceAddress_ArpFileHwAddressLength, ParametersMapping, out int arpFileHwAddressLength))
                {
                    ArpFileHwAddressLength = arpFileHwAddressLength;
                }
                
                if (Image.OemStorage.GetData<string>((OemParam)Param_NetSollaRix_DeviceAddress_ArpFileIpAddressHeaderName, ParametersMapping, out string arpFileIpAddressHeaderName))
                {
                    ArpFileIpAddressHeaderName = arpFileIpAddressHeaderName;
                }
                
                if (Image.OemStorage.GetData<int>((OemParam)Param_NetSollaRix_DeviceAddress_ArpFileIpAddressLength, ParametersMapping, out int arpFileIpAddressLength))
                {
                    ArpFileIpAddressLength = arpFileIpAddressLength;
                }
                
                // Because overridden values are stored on the properties, a later Write emits them
                // into the stream in place of the values originally read.
                if (Image.OemStorage.GetData<string>((OemParam)Param_NetSollaRix_DeviceAddress_ArpFileName, ParametersMapping, out string arpFileName))
                {
                    ArpFileName = arpFileName;
                }
            }
        }

        #endregion
    }
}
