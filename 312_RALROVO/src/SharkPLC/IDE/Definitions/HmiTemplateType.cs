namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// Undefined is the default value of this enum.
    /// </summary>
    public enum HmiTemplateType
    {
        Undefined,
        FunctionBlock,
        Program,
        PLC,
        Terminal,
        UserDataset,

        // The names the HMI modules (156, 158, 159, 262, 276, 346, 357, 370, 393) give template types. The
        // spellings of the types above join them (a PLC template is the one assigned a controller); "no type" is
        // Undefined under all its names; the device's prefixed name joins Device
        Plc = PLC,
        Controller = PLC,
        Functionblock = FunctionBlock,
        UserDataSet = UserDataset,
        HmiTemplateType_Terminal = Terminal,
        Unknown = Undefined,
        Unset = Undefined,
        Unspecified = Undefined,
        None = Undefined,
        Invalid = Undefined,
        // the others: new values after those above (the saved ones keep their numbers), named by the modules' callers
        AlarmWindow = UserDataset + 1, Alarms, Banner, ButtonFaceplate, CategoricalVariable, Custom, CustomWithFbDataSourceValues,
        CustomWithProgramDataSourceValue, DataProgram, DayLight, Device, DeviceHmi, Event, Export,
        ExportImportScada_DataPointTable, Faceplate, FbTemplate, Fixed, Function, GIAEditor, Gadget,
        GraphicDeviceDefinition, GraphicDeviceResourceDefinition, GraphicalTextMenu, HT102_SCREENS,
        HW_Plc_Configuration, HW_Terminal_Configuration, Interface, KeyboardTemplate, LCD, LCD_SCREENS, LcdLogic,
        LcdMenuGenerator, LogicFunctionBlock, MdtSequencesCrossCompare, Menu, Modal, ModalWindow, Mode, PackedMenu,
        PlcRoot, PlcTemplate, PlcText, Popup, Pou, PrgConfigObjectTemplateProgram, ProcessViewTemplate,
        ProgramTemplate, Report, RootCode, Screen, Shark5KeysTemplate, StandaloneExcel, Standard, Status,
        TerminalMenu, TerminalTemplate, TerminalText, TextTemplateTextMenu, UserDialog, UserHmi, Widget, Window,
        editingGraphic,
        HmiTemplateType_Device = Device
    }
}
