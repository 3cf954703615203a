/*
 * Records where a point's value lies in hardware and how to read it: address, length, data type,
 * ST type, sign and byte order.
 */
using RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks.SimpleParser
{
    class SimpleParserHWAddress
    {
        public int Address { get; set; }
        public int DataType { get; set; }
        public int Length { get; set; }
        public ElementaryType StType { get; set; }
        public bool Signed { get; set; }
        public int ByteOrder { get; set; }
    }
}
