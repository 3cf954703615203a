using System;
using System.Diagnostics;

namespace RALROVO.SharkPLC.ImageParser
{
    [DebuggerDisplay("field, name = {Name}, offs = {Offset}, type = {Type}, meta = {Metadata}, flag = {Flag}, init = {InitVal}")]
    public struct ParameterDescriptor
    {
        public readonly string Name;
        public readonly DataTypeSection Type;
        public readonly Flags Flag;
        public readonly Metadata Metadata;


        /// <summary>
        /// Initial value only to be used for escapers and etc.
        /// Not suitable for automatic initialization as it is stored in buffer with locally defined endianness.
        /// </summary>
        public Value InitVal { get; internal set; }

        internal ParameterDescriptor(string name, DataTypeSection type, Flags flag, Metadata meta)
        {
            // Assigning default first is needed before the struct's fields and the InitVal backing
            // field can be set in this constructor.
            this = default(ParameterDescriptor);

            Name = name;
            Type = type;
            Flag = flag;
            Metadata = meta;

            // Parameter direction flags are also reflected in Metadata, so callers can check
            // either one.
            if ((flag & Flags.In) != 0)
                Metadata |= Metadata.In;

            if ((flag & Flags.Out) != 0)
                Metadata |= Metadata.Out;
        }
    }
}
