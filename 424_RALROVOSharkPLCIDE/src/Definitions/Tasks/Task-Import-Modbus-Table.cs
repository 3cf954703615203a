/*
 * Defines the data the Modbus table import works with: the arguments copied from the import
 * dialog's result, the locale and separator pair, and a variable prototype that keeps the raw
 * input with its type string and retain flag.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.SharkPLC.IDE.Definitions.Modbus.TableImportExport;
    using RALROVO.SharkPLC.IDE.Views.Dialog;

    public struct ImportModbusTableArgs
    {
        internal Item Device { get; set; }

        internal string DefaultModule { get; set; }

        internal string Path { get; set; }

        internal DeviceImportMode ImportMode { get; set; }

        internal TableTarget Target { get; set; }

        /// <summary>
        /// Copies the dialog's default module, input path, import mode and target, and pairs them
        /// with the device.
        /// </summary>
        public ImportModbusTableArgs(Item device, ImportModbusTableDialogResult result)
            : this()
        {
            Device = device;
            DefaultModule = result.DefaultModuleName;
            Path = result.InputPath;
            ImportMode = result.ImportMode;
            Target = result.Target;
        }
    }

    internal struct FormatInfo
    {
        public Locale Locale { get; set; }

        public char Separator { get; set; }
    }

    internal class VariablePrototype
    {
        public RALROVO.SharkPLC.IDE.Definitions.CodeModel.VariableModelReference Reference { get; set; }

        public string RawInput { get; set; }

        public string TypeString { get; set; }

        public bool Retain { get; set; }
    }

}
