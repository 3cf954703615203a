/*
 * Abstract serializable base for filter parameters. Subclasses supply ReadFrom and WriteTo, every
 * subclass shares the element name 'df', and TypeId comes from the SerializationGuid attribute of
 * the runtime subclass.
 */
namespace RALROVO.SCADA.Shared.Data
{
    using RALROVO.Core.Persistence.Serialization;
    using System;

    public abstract class DataFilterParameter : IRalrovoSerializable
    {
        public DataFilterParameter()
        {
        }

        public string DefaultName
        {
            get
            {
                return "df";
            }
        }

        public abstract void ReadFrom(IReader reader);
        public virtual Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(base.GetType());
            }
        }
        public abstract void WriteTo(IWriter writer);
    }
}
