/*
 * A comm target that points at a device in the solution model through an ItemReference. Its
 * display text is the element's name while the reference resolves, and a localized "n/a"
 * otherwise. The reference is saved as a nested object only when it is set. Clone passes the same
 * ItemReference object to the copy, so both targets share it.
 */
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.DataModel
{
  [SerializationGuid("133A9935-8CF6-4695-9252-EA2810886030")]
  public sealed class DeviceCommTarget : PropertyChangedNotifierBase, ICommTarget
  {
    private const string XML_NAMESPACE = "http://dev.vendor.example/shark-ide-2";

    private const string XML_ATTR_reference = "reference";

    private ItemReference m_DeviceRef;

    public ItemReference DeviceRef
    {
      get { return m_DeviceRef; }
      set { ChangeProperty(ref m_DeviceRef, value); }
    }

    public string DisplayValue
    {
      // A null reference and an unresolved one both show "n/a".
      get { return m_DeviceRef?.IsResolved == true ? m_DeviceRef.Element.GetName() : GT._("n/a"); }
    }

    public DeviceCommTarget(ItemReference itemRef = null)
    {
      DeviceRef = itemRef;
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
      if (m_DeviceRef != null)
        writer.WriteObject(XML_NAMESPACE, XML_ATTR_reference, m_DeviceRef);
    }

    public void ReadFrom(IReader reader)
    {
      DeviceRef = reader.ReadObject<ItemReference>(XML_NAMESPACE, XML_ATTR_reference);
    }

    public object Clone()
    {
      return new DeviceCommTarget(m_DeviceRef);
    }
  }
}
