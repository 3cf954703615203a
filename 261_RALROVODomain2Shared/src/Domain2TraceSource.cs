using System.Diagnostics;

namespace RALROVO.Domain2.Shared
{
    /// <summary>
    /// The trace source the Domain2 server writes to; its listeners come from the host's
    /// &lt;system.diagnostics&gt; section under the source name.
    /// </summary>
    public static class Domain2TraceSource
    {
        public static readonly TraceSource Engine = new TraceSource("RALROVO.Domain2.Engine");
    }
}
