using System.Diagnostics;
using RALROVO.Core.Logging;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
  /// <summary>
  /// Class solves RT2Com tracing and delegates it to <see cref="RalrovoTraceSource"/>.
  /// </summary>
  public static class Rt2TraceSource
  {
    /// <summary>
    /// Null until Engine is assigned; the shared TraceEvent receives whatever is set at call time.
    /// </summary>
    private static RalrovoTraceSource m_Trace;

    /// <summary>
    /// Assignable RALROVO trace source.
    /// </summary>
    public static RalrovoTraceSource Engine
    {
      // Write-only, so callers can replace the trace source but cannot read it back here.
      set
      {
        m_Trace = value;
      }
    } // Engine

    /// <summary>
    /// General method for FW logging.
    /// </summary>
    /// <param name="format">Trace caption</param>
    /// <param name="args">Evaluation arguments</param>
    public static void TraceEvent(TraceEventType eventType, int id, string format, params object[] args)
    {
      // The static overload takes the source as an argument, so the null check lies with
      // RalrovoTraceSource.
      RalrovoTraceSource.TraceEvent(m_Trace, eventType, id, format, args);
    } // TraceEvent
  } // class Rt2TraceSource
}
