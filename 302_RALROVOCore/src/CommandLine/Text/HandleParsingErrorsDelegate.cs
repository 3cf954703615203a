namespace CommandLine.Text
{
    /// <summary>
    /// Called to handle parsing errors while building the help text.
    /// </summary>
    /// <param name="current">The help text being built.</param>
    public delegate void HandleParsingErrorsDelegate(HelpText current);
}
