/*
 * Declares the argument-parser contract, an internal parse-state flag set, a two-way argument
 * cursor, and a callback type that receives a HelpText.
 */
using System;
using System.IO;
using CommandLine;
using CommandLine.Text;

namespace CommandLine
{
    #region Command line infrastructure

    /// <summary>
    /// Defines a command line argument parser.
    /// </summary>
    public interface ICommandLineParser
    {
        bool ParseArguments(string[] args, object options);
        /// <summary>
        /// Overload that also takes a TextWriter named helpWriter.
        /// </summary>
        bool ParseArguments(string[] args, object options, TextWriter helpWriter);
    }

    /// <summary>
    /// Values are distinct bits, so they combine; Success | MoveOnNextElement is 5.
    /// </summary>
    [Flags]
    enum ParserState : ushort
    {
        Success = 1,
        Failure = 2,
        MoveOnNextElement = 4,
    }

    interface IArgumentEnumerator : IDisposable
    {
        string GetRemainingFromNext();
        string Next { get; }
        bool IsLast { get; }
        bool MoveNext();
        bool MovePrevious();
        string Current { get; }
    }

    #endregion
}

namespace CommandLine.Text
{
    public delegate void HandleParsingErrorsDelegate(HelpText current);
}
