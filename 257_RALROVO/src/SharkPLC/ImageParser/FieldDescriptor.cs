/*
 * Describes one function-block field, holding its name, offset and type in a FieldRecord together
 * with flags and metadata, and mirrors the In and Out flags into the metadata.
 */
using RALROVO.SharkPLC.ImageParser.TypeModel;

namespace RALROVO.SharkPLC.ImageParser
{
    [System.Diagnostics.DebuggerDisplay("field, name = {Name}, offs = {Offset}, type = {Type}, meta = {Metadata}, flag = {Flag}")]
    public struct FieldDescriptor
    {
        public readonly FieldRecord FieldRecord;
        public string Name => FieldRecord.Name;
        public int Offset => FieldRecord.Offset;
        public DataTypeSection Type => (DataTypeSection)FieldRecord.Type;
        public readonly Metadata Metadata;
        public readonly Flags Flag;

        internal FieldDescriptor(string name, int offset, DataTypeSection type, Flags flag, Metadata meta)
        {
            this.FieldRecord = new FieldRecord(name, offset, type);
            this.Flag = flag;
            this.Metadata = meta;
            // Copies the In and Out flags into the metadata, so both report the field's direction.
            if ((flag & Flags.In) != 0)
                this.Metadata |= Metadata.In;
            if ((flag & Flags.Out) != 0)
                this.Metadata |= Metadata.Out;
        }
    }
}
