using System.IO;

namespace CommandLine
{
  /// <summary>
  /// Defines a command-line parser.
  /// </summary>
  public interface ICommandLineParser
  {
    /// <summary>
    /// Parses the command line arguments and tries to fill the given object's members.
    /// </summary>
    /// <param name="args">The command line arguments.</param>
    /// <param name="options">The instance that should be populated.</param>
    /// <returns>Returns <value>true</value> if the parsing succeeded, <value>false</value> otherwise.</returns>
    bool ParseArguments(string[] args, object options);
    /// <summary>
    /// Parses the command line arguments and tries to fill the given object's members.
    /// </summary>
    /// <param name="args">The command line arguments.</param>
    /// <param name="options">The instance that should be populated.</param>
    /// <param name="helpWriter">The writer used for help output.</param>
    /// <returns>Returns <value>true</value> if the parsing succeeded, <value>false</value> otherwise.</returns>
    bool ParseArguments(string[] args, object options, TextWriter helpWriter);
  }
}
