/*
 * Lists the HMI variable data types, numbered 0 for Bool through 23 for LDT, plus a catch-all.
 */
using System;
using System.Xml.Linq;

namespace RALROVO.Core.Extensions
{
    public enum HmiVariableTypes
    {
        Bool,
        Sint,
        Int,
        Dint,
        Lint,
        Usint,
        Uint,
        Udint,
        Ulint,
        Byte,
        Word,
        Dword,
        Lword,
        Real,
        Lreal,
        Time,
        Date,
        TOD,
        Dt,
        String,
        LTime,
        LDate,
        LTOD,
        LDT,

        /// <summary>
        /// The explicit value keeps Other fixed even if members are added above it.
        /// </summary>
        Other = 1000000
    }
}
