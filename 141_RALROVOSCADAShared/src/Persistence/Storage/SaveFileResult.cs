/*
 * Result of a save whose log text is always the empty string.
 */
using RALROVO.SCADA.Shared.Plugins;

namespace RALROVO.SCADA.Shared.Persistence.Storage
{
    public struct SaveFileResult
    {
        public string ToStringLog()
        {
            var s = string.Empty;

            return s;
        }
    }
}
