/*
 * Single shared trace source, created and checked against the module licence in the static
 * constructor on first use of Engine; if that check throws, every later access fails with
 * TypeInitializationException.
 */
using RALROVO.Core.License;
using RALROVO.Core.Logging;

namespace RALROVO.SCADA.Shared
{
    public static class ScadaServerTraceSource
    {
        private static readonly RalrovoTraceSource m_TraceSource;

        public static RalrovoTraceSource Engine => m_TraceSource;

        static ScadaServerTraceSource()
        {
            m_TraceSource = new RalrovoTraceSource("JalmeDorScadaServer");
            ProductLicense.CheckModuleLicense(Engine, true, true);
        }
    }
}
