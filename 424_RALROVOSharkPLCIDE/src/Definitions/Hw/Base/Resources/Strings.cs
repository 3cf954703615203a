#pragma warning disable 1591

using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw.Base.Resources
{
    /// <summary>
    /// Base resources directory
    /// </summary>
    public static class Strings
    {

        /// <summary>
        /// Same msgid as FoundModulesAddress. A gettext catalog holds one translation per msgid, so
        /// both labels show the same word.
        /// </summary>
        public static string Address => GT._("Address");
        public static string SleepSpan => GT._("Sleep Span");
        public static string MaximalLatency => GT._("Maximum Latency");
        public static string Id => GT._("ID");
        public static string WaitTime => GT._("Wait Time");
        public static string InitValue => GT._("Init Value");
        public static string GroupRequest => GT._("Group Request");
        public static string Synchronization => GT._("Synchronization");
        public static string Active => GT._("Active");
        /// <summary>
        /// The space and ellipsis are part of the msgid and must match the catalog entry exactly.
        /// </summary>
        public static string CheckingControllerState => GT._("Checking controller state ...");
        public static string ReturnToCurrentState => GT._("Return controller to current state while finished.");
        public static string SelectEndpointDevice => GT._("Select endpoint device.");
        public static string DetectionProgress => GT._("Detection Progress");

        // Detect modules dialog
        public static string StartAddress => GT._("Start Address:");
        public static string EndAddress => GT._("End Address:");
        public static string FoundModules => GT._("Found modules");
        public static string FoundModulesImport => GT._("Import");
        public static string FoundModulesAddress => GT._("Address");
        /// <summary>
        /// "Type" is also the text of the Type and VariableType properties, so those three share
        /// one translation.
        /// </summary>
        public static string FoundModulesType => GT._("Type");
        public static string FoundModulesVersion => GT._("FW version");
        public static string NewModuleAddress => GT._("New module address");
        /// <summary>
        /// SetAddress and SetBaudrate both resolve the msgid "Set", so they read the same.
        /// </summary>
        public static string SetAddress => GT._("Set");
        public static string NewBaudrate => GT._("New baudrate");
        public static string SetBaudrate => GT._("Set");
        public static string PropertyName => GT._("Property:");
        public static string StartRegister => GT._("Start register");
        public static string RegisterCount => GT._("Register count");
        public static string StoredInEeprom => GT._("Stored in EEPROM");
        public static string ShiftValue => GT._("Shift");

        // Modbus module configuration
        public static string AddProperty => GT._("Add");
        public static string DelProperty => GT._("Delete");
        public static string Offset => GT._("Offset");
        public static string ByteCount => GT._("Byte count");

        /// <summary>
        /// Arg1 and Arg2 are abbreviated in the msgid itself, so translators see the shortened
        /// form.
        /// </summary>
        public static string Argument1 => GT._("Arg1");

        public static string Argument2 => GT._("Arg2");
        public static string ReadOnly => GT._("Read Only");

        //Modbus Scanner
        public static string Name => GT._("Name");
        public static string MappedVariable => GT._("Mapped variable");

        public static string ClearFilterValues => GT._("Clear Filter Values");
        public static string Namespace => GT._("Namespace");
        public static string Type => GT._("Type");
        public static string Kind => GT._("Kind");


        public static string RegistersExportPath => GT._("Registers Export Path");
        public static string CoilsExportPath => GT._("Coils Export Path");
        public static string ColumnSeparator => GT._("Column Separator");
        public static string IncludeHeader => GT._("Include Header");
        public static string IncludeFooter => GT._("Include Footer");
        public static string OverwriteExisting => GT._("Ovewrite Existing");
        /// <summary>
        /// Comma, Semicolon and Tabulator each put their separator character in quotes inside the
        /// msgid, for example "Comma (',')".
        /// </summary>
        public static string Comma => GT._("Comma (',')");
        public static string Semicolon => GT._("Semicolon (';')");
        /// <summary>
        /// The '\t' in this C# literal is an escape, so the msgid holds a real tab character
        /// between the quotes (written \t in a .po file), not a backslash followed by a t.
        /// </summary>
        public static string Tabulator => GT._("Tabulator ('\t')");

        public static string Function => GT._("Function");
        public static string Transform => GT._("Simple Transform");

        //Modbus Simple Import Table

        public static string DefaultModule => GT._("Default module");
        public static string InputPath => GT._("Input path");
        public static string ImportMode => GT._("Import mode");

        /// <summary>
        /// Same msgid as FoundModulesImport, so both share one translation.
        /// </summary>
        public static string Import => GT._("Import");
        public static string ImportByVariable => GT._("Import by Variable");
        public static string ImportByAddress => GT._("Import by Address");

        public static string Reason => GT._("Reason");
        public static string Module => GT._("Module");
        public static string Variable => GT._("Variable");
        public static string VariableType => GT._("Type");
        public static string Property => GT._("Property");
        public static string Line => GT._("Line");

        public static string Retain => GT._("Retain");
        public static string Value => GT._("Value");
        public static string Error => GT._("Error");

        public static string ValueCantBeZero => GT._("Value cannot be zero");
        public static string InvalidValue => GT._("Invalid value");
        public static string FunctionUnsupportedType => GT._("Type is not supported by selected function");

        /// <summary>
        /// Shared button captions: a dialog that uses Ok, Cancel or Close reads the one translation
        /// of that word.
        /// </summary>
        public static string Ok => GT._("OK");
        public static string Cancel => GT._("Cancel");
        public static string Close => GT._("Close");

        public static string IncorrectByteOrderFormat => GT._("Incorrect byte order format");
        public static string TooManyElements => GT._("Too many elements");
        public static string PleaseResolveAllErrorsBeforeProceeding => GT._("Please resolve all errors before proceeding");
        public static string YouMustCommitAllChangesToMakeThemPermanent => GT._("You must commit all changes to make them permanent");
        public static string Status => GT._("Status");

        public static string HexadecimalValue => GT._("Hexadecimal");
        public static string BinaryValue => GT._("Binary");

        /// <summary>
        /// The msgid is the abbreviation "Last Comm", so translations are matched against that
        /// short form, not against a full phrase.
        /// </summary>
        public static string LastCommunication => GT._("Last Comm");

        public static string ElementsDontMatchType => GT._("Number of elements doesn't fit the desired type.");

        public static string WriteToEeprom => GT._("Write to EEPROM");

        public static string Replicate => GT._("Replicate");

        public static string Refresh => GT._("Refresh");

        public static string Select => GT._("Select");
        public static string SelectAll => GT._("Select all");
        public static string Clear => GT._("Clear");
        public static string ClearAll => GT._("Clear all");

        public static string StartingElement => GT._("Starting Element");

        public static string DeviceIpAddress => GT._("Device Hostname");

        public static string DevicePort => GT._("Device Port");

        public static string DeviceAddress => GT._("Device Address");
        
        public static string ControllerMustBeInCommissioning => GT._("Controller must be in commissioning mode for communication to work.");

        public static string DontShowAgain => GT._("Don't show again");
        public static string Retry => GT._("Retry");
        //Controller Scanner

        public static string BeginScan => GT._("Begin scan");

        /// <summary>
        /// Properties ending in Colon carry the colon inside the msgid, so the translation also
        /// sets the punctuation for its language.
        /// </summary>
        public static string PortColon => GT._("Port:");
        public static string BaudRateColon => GT._("Baudrate:");
        public static string ParityColon => GT._("Parity:");
        public static string StopBitsColon => GT._("Stop bits:");
        public static string DataBitsColon => GT._("Data bits:");
        public static string FunctionColon => GT._("Function:");
        public static string StartAddressColon => GT._("Start address:");
        public static string EndAddressColon => GT._("End address:");
        public static string StartingElementColon => GT._("Starting element:");
        public static string ElementCountColon => GT._("Element count:");
        /// <summary>
        /// The unit "(ms)" is part of the msgid, so it is translated together with the rest of the
        /// label.
        /// </summary>
        public static string ReadTimeoutColon => GT._("Read timeout (ms):");
        public static string IpRangeColon => GT._("Ip range:");

        public static string IpAddress => GT._("IP Address");
        /// <summary>
        /// DownloadProgressColon and CheckProgressColon end with a space after the colon. That
        /// space belongs to the msgid, so a catalog entry without it would not match.
        /// </summary>
        public static string DownloadProgressColon => GT._("Download Progress: ");
        public static string CheckProgressColon => GT._("Check Progress: ");
        public static string Skip => GT._("Skip");

        public static string UpdateModuleId => GT._("Update Module ID");
        public static string DownloadConfiguration => GT._("Download Configuration");

        public static string Pattern => GT._("Pattern");
        public static string MatchId => GT._("Match Id");
        /// <summary>
        /// CommValueType uses the abbreviated text "Comm Type", the same shortening used by
        /// LastCommunication.
        /// </summary>
        public static string CommValueType => GT._("Comm Type");
        public static string Used => GT._("Used");
        public static string Keys => GT._("Keys");
        public static string StringValues => GT._("String values");
        public static string ShowAllCharacters => GT._("Show all characters");
        public static string LastElementColon => GT._("Last Element:");
        public static string FormatColon => GT._("Format:");

    }
}
#pragma warning restore 1591
