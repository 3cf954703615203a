/*
 * A plain value that pairs a filter id with a name; ToString renders it as the name followed by
 * the id in brackets.
 */
namespace RALROVO.SCADA.Shared.Data
{
    using System;

    public struct DataFilterDescriptor
    {
        public Guid Id;
        public string Name;

        public DataFilterDescriptor(Guid id, string name)
        {
            this.Id = id;
            this.Name = name;
        }

        public override string ToString()
        {
            return string.Format("{0} [Id: {1}]", Name, Id);
        }
    }
}
