/*
 * Selects the syslog message format, after RFC 3164 or RFC 5424.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public enum SyslogOutputType
    {
        RFC3164,
        RFC5424
    }
}
