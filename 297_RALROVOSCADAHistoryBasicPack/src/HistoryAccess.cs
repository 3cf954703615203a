/*
 * Read and write access flags on separate bits, so both can be combined.
 */
using System;

namespace RALROVO.SCADA.History.BasicPack
{
    [Flags]
    public enum HistoryAccess
    {
        Read = 0x1
,
        Write = 0x2
    }
}
