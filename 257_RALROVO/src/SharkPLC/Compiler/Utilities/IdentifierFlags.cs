/*
 * Bit flags describing an identifier, with distinct power-of-two values so they can combine.
 */
using System;

namespace RALROVO.SharkPLC.Compiler.Utilities
{
    [Flags]
    public enum IdentifierFlags : byte
    {
        None = 0x0,
        IsSimple = 0x1,
        IsValid = 0x2,
        ContainsSpecialCharacters = 0x4,
    }
}
