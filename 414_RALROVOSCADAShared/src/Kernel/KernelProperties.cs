/*
 * Holds a kernel's identifying Guid and reads and writes it as a single id element in the kernel
 * file's XML namespace, passing Guid.Empty as the reader's fallback value. TypeId comes from the
 * SerializationGuid attribute on the struct.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Shared.Kernel
{
    [SerializationGuid("DBF60757-E55F-4cbc-96B0-682E8419019D")]
    public struct KernelProperties : IRalrovoSerializable
    {
        public const string KernelFileXmlNamespace = "http://dev.jalmedor.eu/scada/kernel";

        public Guid Id;

        public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); } }

        public string DefaultName { get { return "kernelProperties"; } }

        public void ReadFrom(IReader reader)
        {
            this.Id = reader.ReadValueAsElement<Guid>(KernelFileXmlNamespace, "id", Guid.Empty);
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsElement<Guid>(KernelFileXmlNamespace, "id", this.Id);
        }
    }
}
