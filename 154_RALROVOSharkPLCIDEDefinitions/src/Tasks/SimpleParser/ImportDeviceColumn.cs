/*
 * Fixed zero-based column positions for a simple-parser device import, running from Name at 0 to
 * Y2 at 12.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Tasks.SimpleParser {

    enum ImportDeviceColumn {
        Name = 0,
        Address = 1,
        Length = 2,
        DataType = 3,
        StType = 4,
        ByteOrder = 5,
        Writable = 6,
        K = 7,
        Q = 8,
        X1 = 9,
        Y1 = 10,
        X2 = 11,
        Y2 = 12,
    }

}
