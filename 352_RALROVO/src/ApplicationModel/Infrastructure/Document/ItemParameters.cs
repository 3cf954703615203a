/*
 * Parameters that carry a type id, so they can be looked up by id. The id is stored as a type
 * attribute under a fixed namespace URI.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    public class ItemParameters : Parameters, ITypedById
    {
        public string TypeId
        {
            get;
            private set;
        }

        public ItemParameters()
        {
        }

        protected internal ItemParameters(string typeid)
        {
            this.TypeId = typeid;
        }

        protected override void ReadFrom(IReader reader)
        {
            // On read, the attribute falls back to the current id or an empty string, and the
            // result passes through StringHelper.InternSafe.
            this.TypeId = StringHelper.InternSafe(reader.ReadValueAsAttribute("http://dev.vendor.example/shark-ide-2", "type", this.TypeId ?? string.Empty));
        }

        protected override void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.vendor.example/shark-ide-2", "type", this.TypeId);
        }
    }
}
