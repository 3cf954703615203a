using System.IO;

namespace CommandLine
{
    /// <summary>
    /// Defines the contract to be used to implement a command line parser, if custom infrastructure is required.
    /// </summary>
    public interface ICommandLineParser
    {
        /// <summary>
        /// Parses a command line stream of arguments.
        /// </summary>
        bool ParseArguments(string[] args, object options);
        /// <summary>
        /// Parses a command line stream of arguments and writes to the <see cref="TextWriter"/>
        /// instance all help or error messages.
        /// </summary>
        bool ParseArguments(string[] args, object options, TextWriter helpWriter);
    }
}
