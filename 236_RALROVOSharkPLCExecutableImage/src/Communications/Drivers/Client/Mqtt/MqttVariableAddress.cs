/*
 * Serializes an MQTT variable address as the base VariableAddress fields followed by a generic
 * parser, both using the image's endianness and the shared part information.
 */
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ExecutableImage.MessageProcessors;
using System.Collections.Generic;
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Mqtt
{
    public class MqttVariableAddress : VariableAddress
    {
        private IGenericParser m_Parser;
        public IGenericParser Parser
        {
            get { return this.m_Parser; }
            set { this.m_Parser = value; }
        }

        public MqttVariableAddress(VariableGroup group, FqNameAndOffset variableAndOffset, System.Collections.Generic.IEnumerable<string> userMappedVariables)
            : base(group, variableAndOffset, userMappedVariables)
        {
        }

        public override void Write(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
        {
            base.Write(bw, uidMapper, partInfo);
            // The parser goes after the base fields, and Read restores it from the same position.
            // partInfo is passed to both IGenericParser.Write and IGenericParser.Read so the two
            // sides receive the same part information.
            IGenericParser.Write(this.Image.Endianness, bw, partInfo, this.m_Parser);
        }

        public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            base.Read(br, partInfo);
            this.m_Parser = IGenericParser.Read(this.Image.Endianness, br, partInfo);
        }
    }
}
