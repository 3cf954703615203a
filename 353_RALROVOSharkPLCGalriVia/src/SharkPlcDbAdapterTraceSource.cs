/*
 * Gives all handler logging one shared trace source named SharkPlcDbAdapter, created when the
 * class is first used.
 */
using RALROVO.Core.Logging;

namespace RALROVO.SharkPLC.GalriVia
{
    public static class SharkPlcDbAdapterTraceSource
    {
        #region Variables

        private static RalrovoTraceSource m_TraceSource = new RalrovoTraceSource("SharkPlcDbAdapter");

        #endregion

        #region Properties

        public static RalrovoTraceSource Engine
        {
            get
            {
                return m_TraceSource;
            }
        }

        #endregion
    }
}
