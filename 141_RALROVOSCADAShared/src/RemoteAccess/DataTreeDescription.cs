/*
 * Serializable struct carrying one data tree id, stored as a single id attribute; ToString returns
 * the id itself.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using System.Runtime.InteropServices;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    [SerializationGuid("92099B88-4AA3-4875-849B-BE0684787869")]
    [StructLayout(LayoutKind.Sequential)]
    public struct DataTreeDescription : IRalrovoSerializable
    {
        public string TreeId;

        public DataTreeDescription(string treeId)
        {
            TreeId = treeId;
        }

        public string DefaultName
        {
            get { return "dtd"; }
        }

        public System.Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public void ReadFrom(IReader reader)
        {
            // An absent id attribute reads as null, and the value passes through
            // StringHelper.InternSafe before it is stored.
            TreeId = StringHelper.InternSafe(reader.ReadValueAsAttribute<string>("http://dev.jalmedor.eu/scada/datapoints", "id", null));
        }

        public void WriteTo(IWriter writer)
        {
            // The trailing null is the default value handed to the writer, the same null default
            // used when reading.
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/datapoints", "id", TreeId, null);
        }

        public override string ToString()
        {
            return TreeId;
        }
    }
}
