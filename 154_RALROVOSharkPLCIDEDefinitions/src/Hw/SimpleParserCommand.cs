/*
 * Holds one command definition of the simple parser protocol and persists it as five attributes in
 * a shared namespace through the IRalrovoSerializable reader and writer pair. WriteTo writes
 * cmdtype as the enum member name, then order, command, expected response and length offset.
 * ReadFrom reads the same attribute names back, with 0 or an empty string as the default for each.
 * The type is stored by name, so a stored name that no longer matches a SimpleParserCommandType
 * member loads as Write. The properties are plain get/set wrappers with no validation.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.SimpleParser;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{

    public class SimpleParserCommand : IRalrovoSerializable
    {
        /// <summary>
        /// Every attribute in ReadFrom and WriteTo is qualified by this namespace, so both methods
        /// must keep using the same value or written attributes cannot be found again.
        /// </summary>
        private const string HardwareNamespace = "http://dev.vendor.example/shark-ide-2";

        private SimpleParserCommandType m_Type;
        private uint m_Order;
        private string m_Command;
        private string m_ExpectedResponse;
        /// <summary>
        /// Signed, so a negative offset is written and read back unchanged.
        /// </summary>
        private int m_LengthOffset;

        public SimpleParserCommandType Type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }
        public uint Order
        {
            get { return m_Order; }
            set { m_Order = value; }
        }
        public string Command
        {
            get { return m_Command; }
            set { m_Command = value; }
        }
        public string ExpectedResponse
        {
            get { return m_ExpectedResponse; }
            set { m_ExpectedResponse = value; }
        }

        public int LengthOffset
        {
            get { return m_LengthOffset; }
            set { m_LengthOffset = value; }
        }

        public string DefaultName
        {
            // Returns one fixed name for every instance, independent of any field.
            get { return "AlarmChannelGsmCommandItem"; }
        }
        public void ReadFrom(IReader reader)
        {
            // An absent, empty or unknown "cmdtype" makes Enum.Parse throw; the command then falls
            // back to SimpleParserCommandType.Write (the type the commands editor shows by default)
            // instead of failing the whole load.
            try
            {
                Type = (SimpleParserCommandType)Enum.Parse(typeof(SimpleParserCommandType), reader.ReadValueAsAttribute(HardwareNamespace, "cmdtype", ""));
            }
            catch (Exception)
            {
                Type = SimpleParserCommandType.Write;
            }
            // Typed reads for order and length offset fall back to 0; command and expected
            // response fall back to an empty string.
            Order = reader.ReadValueAsAttribute<uint>(HardwareNamespace, "order", 0);
            Command = reader.ReadValueAsAttribute(HardwareNamespace, "command", "");
            ExpectedResponse = reader.ReadValueAsAttribute(HardwareNamespace, "expectedresponse", "");
            LengthOffset = reader.ReadValueAsAttribute<int>(HardwareNamespace, "lengthoffset", 0);
        }

        public Guid TypeId
        {
            // A new Guid is built on each get, but from one literal, so every instance reports an
            // equal TypeId.
            get { return new Guid("3cff6ee9-015a-4a37-80b5-7f1bfc079774"); }
        }
        public void WriteTo(IWriter writer)
        {
            // ToString writes the member name, which is the form Enum.Parse in ReadFrom expects.
            writer.WriteValueAsAttribute(HardwareNamespace, "cmdtype", Type.ToString());
            writer.WriteValueAsAttribute(HardwareNamespace, "order", Order);
            writer.WriteValueAsAttribute(HardwareNamespace, "command", Command);
            writer.WriteValueAsAttribute(HardwareNamespace, "expectedresponse", ExpectedResponse);
            writer.WriteValueAsAttribute(HardwareNamespace, "lengthoffset", LengthOffset);
        }
    }

}
