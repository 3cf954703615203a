/*
 * Holds a kernel's identifier and persists it through the RALROVO serializer as a single "id"
 * element in the kernel XML namespace, with TypeId taken from the SerializationGuid attribute on
 * the type.
 */
#define SCADA_ST__LOCK_AT_SAVE

using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Shared.Kernel
{
  [SerializationGuid("DBF60757-E55F-4cbc-96B0-682E8419019D")]
  public struct KernelProperties : IRalrovoSerializable
  {
    public const string KernelFileXmlNamespace = "http://dev.vendor.example/scada/kernel";

    #region f_Serizable
    public System.Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }
    public string DefaultName { get { return "kernelProperties"; } }
    public void ReadFrom(IReader reader)
    {
      // Guid.Empty is passed as the fallback for when the "id" element is absent.
      Id = reader.ReadValueAsElement<System.Guid>(
        KernelFileXmlNamespace,
        "id",
        System.Guid.Empty);
    }

    public void WriteTo(IWriter writer)
    {
      writer.WriteValueAsElement<System.Guid>(
          KernelFileXmlNamespace,
          "id",
          Id);
    }
    #endregion f_Serizable

    public System.Guid Id;
  }
}
