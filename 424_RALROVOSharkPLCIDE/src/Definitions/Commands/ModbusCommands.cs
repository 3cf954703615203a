using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    /// <summary>
    /// Commands for Caldelio communication
    /// </summary>
    public static class ModbusCommands
    {
        /// <summary>
        /// Detect Caldelio modules at specified ip addresses
        /// </summary>
        [Export]
        public static readonly RoutedCommand DetectCaldelioModules = new RoutedCommand(
            "RALROVO.SharkPLC.IDE.Definitions.Hw.Modbus.DetectCaldelioModules",
            typeof(ModbusCommands));

        /// <summary>
        /// Set Caldelio module address and baudrate
        /// </summary>
        [Export]
        public static readonly RoutedCommand SetModuleAddressBaudRate = new RoutedCommand(
            "RALROVO.SharkPLC.IDE.Definitions.Hw.Modbus.SetModuleAddressBaudRate",
            typeof(ModbusCommands));

        /// <summary>
        /// Command for uploading Caldelio module configuration
        /// </summary>
        [Export]
        public static readonly RoutedCommand CaldelioModuleConfigurationUpload = new RoutedCommand(
            "RALROVO.SharkPLC.IDE.Definitions.Hw.Modbus.CaldelioModuleConfigurationUpload",
            typeof(ModbusCommands));

        /// <summary>
        /// Command for downloading Caldelio module configuration
        /// </summary>
        [Export]
        public static readonly RoutedCommand CaldelioModuleConfigurationDownload = new RoutedCommand(
            "RALROVO.SharkPLC.IDE.Definitions.Hw.Modbus.CaldelioModuleConfigurationDownload",
            typeof(ModbusCommands));

        /// <summary>
        /// CaldelioAddProperty and CaldelioDelProperty add and remove property rows in the Caldelio module
        /// configuration.
        /// </summary>
        [Export]
        public static readonly RoutedCommand CaldelioAddProperty = new RoutedCommand(
            "RALROVO.SharkPLC.IDE.Definitions.Hw.Modbus.CaldelioAddProperty",
            typeof(ModbusCommands));

        [Export]
        public static readonly RoutedCommand CaldelioDelProperty = new RoutedCommand(
            "RALROVO.SharkPLC.IDE.Definitions.Hw.Modbus.CaldelioDelProperty",
            typeof(ModbusCommands));

        /// <summary>
        /// Opens the address view for a Caldelio module.
        /// </summary>
        [Export]
        public static readonly RoutedCommand CaldelioOpenAddressView = new RoutedCommand(
            "RALROVO.SharkPLC.IDE.Definitions.Hw.Modbus.CaldelioOpenAddressView",
            typeof(ModbusCommands));


        /// <summary>
        /// Skips the current stage of a commissioning run.
        /// </summary>
        [Export]
        public static readonly RoutedCommand CommissioningSkipStage = new RoutedCommand(
            "RALROVO.SharkPLC.IDE.Definitions.Hw.Modbus.CommissioningSkipStage",
            typeof(ModbusCommands));

        /// <summary>
        /// DownloadValues and UploadValues transfer values only, separate from the configuration
        /// upload and download commands above.
        /// </summary>
        [Export]
        public static readonly RoutedCommand DownloadValues = new RoutedCommand(
            "RALROVO.SharkPLC.IDE.Definitions.Hw.Modbus.DownloadValues",
            typeof(ModbusCommands));

        [Export]
        public static readonly RoutedCommand UploadValues = new RoutedCommand(
            "RALROVO.SharkPLC.IDE.Definitions.Hw.Modbus.UploadValues",
            typeof(ModbusCommands));

    }
}
