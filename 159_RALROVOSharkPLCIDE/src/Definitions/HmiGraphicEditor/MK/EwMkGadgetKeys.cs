namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK
{
    /// <summary>
    /// Contains all the gadget keys of embedded graphic gadgets
    /// </summary>
    public static class EwMkGadgetKeys
    {
        #region Oceanic

        /// <summary>
        /// ew_AutoModeIndicator
        /// </summary>
        public const string AutoModeIndicator = "ew_AutoModeIndicator";

        /// <summary>
        /// ew_LinkButton
        /// </summary>
        public const string LinkButton = "ew_LinkButton";

        #endregion

        #region Standard

        /// <summary>
        /// ew_Button
        /// </summary>
        public const string Button = "ew_Button";

        /// <summary>
        /// ew_BarDigitalSetter
        /// </summary>
        public const string BarDigitalSetter = "ew_BarDigitalSetter";

        /// <summary>
        /// ew_CircleDigitalSetter
        /// </summary>
        public const string CircleDigitalSetter = "ew_CircleDigitalSetter";

        /// <summary>
        /// ew_AnalogClock11
        /// </summary>
        public const string AnalogClock11 = "ew_AnalogClock11";

        /// <summary>
        /// ew_AnalogClock16
        /// </summary>
        public const string AnalogClock16 = "ew_AnalogClock16";

        /// <summary>
        /// ew_DigitalClock12h
        /// </summary>
        public const string DigitalClock12h = "ew_DigitalClock12h";

        /// <summary>
        /// ew_DigitalClock24h
        /// </summary>
        public const string DigitalClock24h = "ew_DigitalClock24h";

        /// <summary>
        /// ew_Date
        /// </summary>
        public const string Date = "ew_Date";

        /// <summary>
        /// ew_VerticalAnalogSetter
        /// </summary>
        public const string VerticalAnalogSetter = "ew_VerticalAnalogSetter";

        /// <summary>
        /// ew_HorizontalAnalogSetter
        /// </summary>
        public const string HorizontalAnalogSetter = "ew_HorizontalAnalogSetter";

        /// <summary>
        /// ew_VerticalDigitalSetter
        /// </summary>
        public const string VerticalDigitalSetter = "ew_VerticalDigitalSetter";

        /// <summary>
        /// ew_HorizontalDigitalSetter
        /// </summary>
        public const string HorizontalDigitalSetter = "ew_HorizontalDigitalSetter";

        /// <summary>
        /// ew_TemperatureSetter
        /// </summary>
        public const string TemperatureSetter = "ew_TemperatureSetter";

        /// <summary>
        /// ew_RoomTemperatureIndicator
        /// </summary>
        public const string RoomTemperatureIndicator = "ew_RoomTemperatureIndicator";

        /// <summary>
        /// ew_IconStatic
        /// </summary>
        public const string IconStatic = "ew_IconStatic";

        /// <summary>
        /// ew_IconDynamic
        /// </summary>
        public const string IconDynamic = "ew_IconDynamic";

        /// <summary>
        /// ew_VerticalText
        /// </summary>
        public const string VerticalText = "ew_VerticalText";

        /// <summary>
        /// ew_HorizontalText
        /// </summary>
        public const string HorizontalText = "ew_HorizontalText";

        /// <summary>
        /// ew_VerticalTextIndicator
        /// </summary>
        public const string VerticalTextIndicator = "ew_VerticalTextIndicator";

        /// <summary>
        /// ew_HorizontalTextIndicator
        /// </summary>
        public const string HorizontalTextIndicator = "ew_HorizontalTextIndicator";

        /// <summary>
        /// ew_Timer
        /// </summary>
        public const string Timer = "ew_Timer";

        /// <summary>
        /// ew_ValueBlock4
        /// </summary>
        public const string ValueBlock4 = "ew_ValueBlock4";

        /// <summary>
        /// ew_ValueBlock3
        /// </summary>
        public const string ValueBlock3 = "ew_ValueBlock3";

        /// <summary>
        /// ew_ValueBlock2
        /// </summary>
        public const string ValueBlock2 = "ew_ValueBlock2";

        /// <summary>
        /// ew_ValueBlock1
        /// </summary>
        public const string ValueBlock1 = "ew_ValueBlock1";

        /// <summary>
        /// ew_Graph
        /// </summary>
        public const string Graph = "ew_Graph";

        /// <summary>
        /// ew_SchedulerInt
        /// </summary>
        public const string SchedulerInt = "ew_SchedulerInt";

        /// <summary>
        /// ew_SchedulerBool
        /// </summary>
        public const string SchedulerBool = "ew_SchedulerBool";

        /// <summary>
        /// ew_SchedulerReal
        /// </summary>
        public const string SchedulerReal = "ew_SchedulerReal";

        /// <summary>
        /// ew_Image
        /// </summary>
        public const string Image = "ew_Image";

        /// <summary>
        /// ew_Gauge18
        /// </summary>
        public const string Gauge18 = "ew_Gauge18";

        /// <summary>
        /// ew_Gauge12
        /// </summary>
        public const string Gauge12 = "ew_Gauge12";

        /// <summary>
        /// ew_DynamicBarGraph
        /// </summary>
        public const string DynamicBarGraph = "ew_DynamicBarGraph";

        /// <summary>
        /// ew_BipolarDynamicBarGraph
        /// </summary>
        public const string BipolarDynamicBarGraph = "ew_BipolarDynamicBarGraph";

        /// <summary>
        /// ew_SwitchButton
        /// </summary>
        public const string SwitchButton = "ew_SwitchButton";

        /// <summary>
        /// ew_ImageDynamic
        /// </summary>
        public const string ImageDynamic = "ew_ImageDynamic";

        /// <summary>
        /// ew_PushButton
        /// </summary>
        public const string PushButton = "ew_PushButton";

        /// <summary>
        /// ew_InfoGraph
        /// </summary>
        public const string InfoGraph = "ew_InfoGraph";

        #endregion
    }
}
