using RALROVO.Core.DomainWrapper.Client;
using RALROVO.Core.Globalization;
using RALROVO.Core.Globalization.Texts;

namespace RALROVO.SCADA.Shared
{
    public static class ScadaConstants
    {
        /// <summary>
        /// Constant string identifying SCADA as a source type. Changing it changes the value every
        /// consumer compares against.
        /// </summary>
        public const string SourceType = "SCADA";

        /// <summary>
        /// Key for permissions stored in the domain memory.
        /// </summary>
        public const string ScadaExternalPermissonsKey = "Scada";
    }
}
