/*
 * Callback invoked with the current HelpText to handle parsing errors.
 */
namespace CommandLine.Text
{
  public delegate void HandleParsingErrorsDelegate(HelpText current);
}
