/*
 * Pairs a history GUID with a display name as a data contract; ToString renders a name such as
 * Tank level as "Tank level [Id: <guid>]".
 */
using System;
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.History
{
  [DataContract]
  public struct ValueHistoryDescriptor
  {
    [DataMember]
    public Guid Id;
    [DataMember]
    public String Name;

    public ValueHistoryDescriptor(Guid id, String name)
    {
      Id = id;
      Name = name;
    }

    public override string ToString()
    {
      return $"{Name} [Id: {Id}]";
    }
  }
}
