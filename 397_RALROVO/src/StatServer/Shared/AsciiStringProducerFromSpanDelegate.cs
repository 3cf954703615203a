/*
 * Declares a delegate that produces a string from a read-only span of bytes.
 */
using System;

namespace RALROVO.StatServer.Shared
{
    [Obsolete("kvuli standard 2.0 trosku pres ruku. shared je pouzity v mnoha jinych projektech, ktere nemusi byt 2.1")]
    public delegate String AsciiStringProducerFromSpanDelegate(ReadOnlySpan<byte> data);
}
