/*
 * Writes a message processor as one type byte followed by its own content. Reading creates the
 * matching subclass and lets it consume that content.
 */
using System.IO;
using RALROVO.Core.JPath.Tokens;
using RALROVO.Core.JPath.Utility;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Mqtt
{
    public abstract class IMessageProcessor
    {
        public abstract void ReadContent(Endianness endian, BinaryReader br);
        public abstract void WriteContent(Endianness endian, BinaryWriter bw);

        public static void Write(Endianness kind, IMessageProcessor messageProcessor, BinaryWriter bw)
        {
            // The type is chosen by the runtime class. Null or any other subclass is written as
            // None with no content, and Read then returns null.
            MessageProcessorType type = (messageProcessor is JPathProcessor) ? MessageProcessorType.JPath :
                                        (messageProcessor is TemplatedBlobProcessor) ? MessageProcessorType.TemplatedBlob :
                                        MessageProcessorType.None;

            GenericBitConverter.WriteUInt8(kind, (byte)type, bw);

            if (type != MessageProcessorType.None)
            {
                messageProcessor.WriteContent(kind, bw);
            }
        }

        public static IMessageProcessor Read(Endianness kind, BinaryReader br)
        {
            IMessageProcessor result;
            // The type byte is read straight from the reader, and since it is a single byte its
            // order does not depend on kind.
            switch ((MessageProcessorType)br.ReadByte())
            {
                case MessageProcessorType.JPath: result = new JPathProcessor(); break;
                case MessageProcessorType.TemplatedBlob: result = new TemplatedBlobProcessor(); break;
                default:
                    result = null;
                    break;
            }

            if (result != null)
            {
                result.ReadContent(kind, br);
            }

            return result;
        }
    }
}
