namespace RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel
{
    /// <summary>
    /// The type keys of the data point table's gadgets (never came; written from its caller,
    /// the gadget validators' constraints): the ids the gadgets are defined under ("dp_…", as the
    /// gadget properties and the data point storage name them).
    /// </summary>
    public static class DpTableGadgetType
    {
        public const string AlarmStatusKey = "dp_alarmStatus";
        public const string AlarmPointKey = "dp_alarmPoint";
        public const string AnalogInputKey = "dp_analogInput";
        public const string AnalogOutputKey = "dp_analogOutput";
        public const string DateTimeInputKey = "dp_dateTimeInput";
        public const string DateTimeOutputKey = "dp_dateTimeOutput";
        public const string DigitalInputKey = "dp_digitalInput";
        public const string DigitalOutputKey = "dp_digitalOutput";
        public const string StringInputKey = "dp_stringInput";
        public const string StringOutputKey = "dp_stringOutput";
        public const string TimeSpanInputKey = "dp_timeSpanInput";
        public const string TimeSpanOutputKey = "dp_timeSpanOutput";
        public const string ControllerConnectionStatusKey = "dp_controllerConnectionStatus";
        public const string TPGKey = "dp_tpg";
    }
}
