/*
 * Combinable flags for parse success, failure and moving to the next element.
 */
using System;

namespace CommandLine
{
  [Flags]
  internal enum ParserState : ushort
  {
    Success = 1,
    Failure = 2,
    MoveOnNextElement = 4
  }
}
