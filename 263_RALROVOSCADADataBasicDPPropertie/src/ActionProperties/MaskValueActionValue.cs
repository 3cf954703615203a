/*
 * Holds the two 64-bit masks used by the mask init action, where the result is AndMask ORed with
 * the bits of the old value selected by NopMask. The struct serializes itself as two attributes
 * and reports its type id from its SerializationGuid attribute.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
  [SerializationGuid("CEA1F4F5-60F6-41D8-833A-9ABDD54DB0ED")]
  public struct MaskValueActionValue : IRalrovoSerializable
  {
    public ulong AndMask;
    public ulong NopMask;

    #region IRalrovoSerializable Members

    public string DefaultName { get { return "mvav"; } }

    public System.Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid (this.GetType()); } }

    public MaskValueActionValue (MaskValueActionValue other)
    {
      this.AndMask = other.AndMask;
      this.NopMask = other.NopMask;
    }

    public void ReadFrom (IReader reader)
    {
        // A missing attribute reads as 0, which for NopMask clears every old bit.
        AndMask = reader.ReadValueAsAttribute ("http://dev.vendor.example/scada/basic-props", "and", (ulong) 0);
        NopMask = reader.ReadValueAsAttribute ("http://dev.vendor.example/scada/basic-props", "nop", (ulong) 0);
    }

    public void WriteTo (IWriter writer)
    {
        writer.WriteValueAsAttribute ("http://dev.vendor.example/scada/basic-props", "and", AndMask);
        writer.WriteValueAsAttribute ("http://dev.vendor.example/scada/basic-props", "nop", NopMask);
    }

    #endregion
  }
}
