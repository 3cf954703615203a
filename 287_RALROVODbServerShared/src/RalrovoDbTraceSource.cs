using RALROVO.Core.Logging;

namespace RALROVO.Db.Server.Shared
{
    /// <summary>
    /// The history database's trace sources (System.Diagnostics, configured under
    /// &lt;system.diagnostics&gt; by the source name).
    /// </summary>
    public static class RalrovoDbTraceSource
    {
        public static readonly RalrovoTraceSource Engine = new RalrovoTraceSource("RalrovoDb.Engine");
    }
}
