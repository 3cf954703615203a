using System;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.RcLink
{
    /// <summary>
    /// příznaky tykající se ve vnitřní hlavičky RCLink
    /// </summary>
    [Flags]
    public enum HeaderFlags : int
    {
        /// <summary>
        /// SQW RC(1)/ADV(0) komprese
        /// </summary>
        RC_Compress = 0x01,
        /// <summary>
        /// 1 - ADV komprese, 0 - žádná komprese
        /// </summary>
        ADV_Compress = 0x02,
        /// <summary>
        /// zpráva je první
        /// </summary>
        First = 0x04,
        /// <summary>
        /// zpráva je mezi první a poslední
        /// </summary>
        Process = 0x08,
        /// <summary>
        /// zpráva je poslední
        /// </summary>
        Last = 0x10
    }
}
