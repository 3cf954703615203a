/*
 * A comm target identified by an optional byte address. Because it is not a change notifier,
 * setting Address raises no notification. The address is written as a single attribute, and a
 * missing attribute loads as null. Clone copies the address value, so the copy is independent.
 * Targets sort with unset addresses before any set address.
 */
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.DataModel
{
  [SerializationGuid("448A6207-6385-4757-844E-2338AFFD9651")]
  public sealed class SerialCommTarget : ICommTarget, IComparable<SerialCommTarget>
  {
    private const string XML_NAMESPACE = "http://dev.vendor.example/shark-ide-2";

    private const string XML_ATTRIBUTE_address = "address";

    public string DisplayValue
    {
      get { return Address.HasValue ? Address.Value.ToString() : GT._("n/a"); }
    }

    public byte? Address { get; set; }

    public SerialCommTarget(byte? address = null)
    {
      Address = address;
    }

    public string DefaultName
    {
      get { return GetType().Name; }
    }

    public Guid TypeId
    {
      get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
    }

    public void WriteTo(IWriter writer)
    {
      writer.WriteValueAsAttribute<byte>(XML_NAMESPACE, XML_ATTRIBUTE_address, Address);
    }

    public void ReadFrom(IReader reader)
    {
      // A missing address attribute loads as null, so an unset address saved earlier stays unset.
      Address = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_address, (byte?)null);
    }

    /// <summary>
    /// When this address is set, byte.CompareTo(object) compares it with the boxed other address,
    /// so 3 against 7 is negative and 3 against null is 1. Null against 3 gives -1, and two unset
    /// addresses are equal. The other target must not be null.
    /// </summary>
    public int CompareTo(SerialCommTarget other)
    {
      if (this.Address.HasValue)
        return this.Address.Value.CompareTo(other.Address);
      else if (other.Address.HasValue)
        return -1;
      return 0;
    }

    public object Clone()
    {
      return new SerialCommTarget(Address);
    }
  }
}
