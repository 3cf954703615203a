/*
 * Holds one shared trace source, created at type initialization and exposed as Engine for
 * server-wide logging.
 */
using System.ServiceModel;
using System.Security.Cryptography;
using System.Data.SQLite;
using RALROVO.Core.Logging;
namespace RALROVO.AlarmServer
{
	public static class AlarmsTraceSource
    {
        private static RalrovoTraceSource m_TraceSource = new RalrovoTraceSource("ZalnofenAlarmServer");

        public static RalrovoTraceSource Engine { get { return m_TraceSource; } }
    }
}
