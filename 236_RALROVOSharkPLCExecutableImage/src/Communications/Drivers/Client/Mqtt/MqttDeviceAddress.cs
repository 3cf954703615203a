/*
 * Serializes an MQTT device entry as the base DeviceAddress fields followed by an optional device
 * extension, both using the image's endianness. Write and Read must stay mirror images, because
 * the reader consumes exactly the bytes the writer produced.
 */
using RALROVO.Core.Platforms;
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Mqtt
{
    public class MqttDeviceAddress : DeviceAddress
    {
        private IImageDeviceExtension m_Extension;
        public IImageDeviceExtension Extension
        {
            get { return this.m_Extension; }
            set { this.m_Extension = value; }
        }

        public MqttDeviceAddress(ClientDriverSection driver)
            : base(driver)
        {
        }

        public override void Write(BinaryWriter bw, ImagePartSimpleInfo partInfo)
        {
            base.Write(bw, partInfo);
            if (this.m_Extension != null)
            {
                this.m_Extension.Write(this.Image.Endianness, bw);
            }
            else
            {
                // With no extension, a single zero byte is written where the extension would go.
                // Read hands the same position to IImageDeviceExtension.Read in either case.
                GenericBitConverter.WriteUInt8(this.Image.Endianness, 0, bw);
            }
        }
        public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            base.Read(br, partInfo);
            this.m_Extension = IImageDeviceExtension.Read(this.Image.Endianness, br);
        }
    }
}
