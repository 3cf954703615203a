/*
 * Defines the base for message processors and the tag-based format that stores them. Write emits a
 * one-byte type tag chosen from the runtime class, followed by the processor's own content, and
 * Read maps the tag back to a new instance that then loads that content. Processors of any other
 * class, and null, are stored as the None tag alone and read back as null.
 */
using System;
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.MessageProcessors
{
    public abstract class IMessageProcessor
    {
        public abstract void ReadContent(Endianness endian, BinaryReader br);
        public abstract void WriteContent(Endianness endian, BinaryWriter bw);

        public abstract bool Read<TAdapter>(ReadOnlySpan<byte> message, out int bytesConsumed, TAdapter adapter = default)
            where TAdapter : struct, IMessageProcessorAdapter;

        public abstract bool Write<TAdapter>(Span<byte> destination, out int bytesWritten, bool doLogicalOr,
            TAdapter adapter = default)
            where TAdapter : struct, IMessageProcessorAdapter;

        public abstract int GetMaxContentSize<TAdapter>(TAdapter adapter = default) where TAdapter : struct, IMessageProcessorAdapter;

        public static void Write(Endianness kind, IMessageProcessor messageProcessor, BinaryWriter bw)
        {
            // The tag follows from the concrete class, not from a property, so a processor class
            // without a case here is stored as None and its content is dropped.
            var type = messageProcessor switch
            {
                JPathProcessor => MessageProcessorType.JPath,
                TemplatedBlobProcessor => MessageProcessorType.TemplatedBlob,
                _ => MessageProcessorType.None
            };

            GenericBitConverter.WriteUInt8(kind, (byte)type, bw);
            if (type is MessageProcessorType.None) return;
            
            messageProcessor.WriteContent(kind, bw);
        }

        
        public static IMessageProcessor Read(Endianness kind, BinaryReader br)
        {
            // The tag is read straight from the BinaryReader, while Write goes through
            // GenericBitConverter; for a single byte the byte order makes no difference.
            var result = (MessageProcessorType)br.ReadByte();

            IMessageProcessor ret = result switch
            {
                MessageProcessorType.JPath => new JPathProcessor(),
                MessageProcessorType.TemplatedBlob => new TemplatedBlobProcessor(),
                MessageProcessorType.None => null,
                _ => null
            };

            ret?.ReadContent(kind, br);

            return ret;
        }
    }
}
