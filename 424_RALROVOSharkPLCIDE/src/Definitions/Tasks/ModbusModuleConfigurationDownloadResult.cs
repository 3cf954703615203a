/*
 * Extends the commissioning result for a Modbus module configuration download with the detected
 * and declared module identifiers and two yes-or-no choices.
 */
using RALROVO.SharkPLC.IDE.Views.Dialog;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public class ModbusModuleConfigurationDownloadResult : DriverCommandCommissioningResult
    {

        #region Properties

        public int DetectedIdentifier { get; set; }
        public int DeclaredIdentifier { get; set; }
        /// <summary>
        /// Computed on every read rather than stored, so with detected 3 and declared 5 it gives
        /// true.
        /// </summary>
        public bool IsModuleIdentifierDifferent { get => DetectedIdentifier != DeclaredIdentifier; }

        public bool UpdateModuleIdentifier { get; set; }

        public bool IsSkipRequested { get; set; }

        #endregion Properties

    }
}
