using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Views.Dialog;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks {
    /// <summary>
    /// Parameters for Import IEC104 Device task
    /// </summary>
    public struct Iec104DeviceImportParameters {
        /// <summary>
        /// Target device; Path is the CSV to read, DefaultModule one of the project module names
        /// offered.
        /// </summary>
        public Item Device;
        public string Path;
        public string DefaultModule;
        /// <summary>
        /// Decides whether rows are added or merged by variable name or by address.
        /// </summary>
        public Iec104DeviceImportMode ImportMode;
    }
}
