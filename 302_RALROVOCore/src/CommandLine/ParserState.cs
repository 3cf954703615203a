using System;

namespace CommandLine
{
    /// <summary>
    /// Represents the state of the parsing of a single argument.
    /// </summary>
    [Flags]
    internal enum ParserState : ushort
    {
        /// <summary>
        /// The argument was parsed successfully.
        /// </summary>
        Success = 1,
        /// <summary>
        /// The argument could not be parsed.
        /// </summary>
        Failure = 2,
        /// <summary>
        /// The parser should move on to the next element.
        /// </summary>
        MoveOnNextElement = 4
    }
}
