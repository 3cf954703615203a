namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK
{
    /// <summary>
    /// Contains all the gadget keys of embedded graphic gadgets with oceanic look
    /// </summary>
    public static class EwMkGadgetKeys_Oceanic
    {
        #region Oceanic

        /// <summary>
        /// ew_AutoModeIndicator_Oceanic
        /// </summary>
        public const string AutoModeIndicator = "ew_AutoModeIndicator_Oceanic";

        /// <summary>
        /// ew_LinkButton_Oceanic
        /// </summary>
        public const string LinkButton = "ew_LinkButton_Oceanic";

        /// <summary>
        /// ew_PrimaryButton_Oceanic
        /// </summary>
        public const string PrimaryButton = "ew_PrimaryButton_Oceanic";

        /// <summary>
        /// ew_SecondaryButton_Oceanic
        /// </summary>
        public const string SecondaryButton = "ew_SecondaryButton_Oceanic";

        /// <summary>
        /// ew_BarDigitalSetter_Oceanic
        /// </summary>
        public const string BarDigitalSetter = "ew_BarDigitalSetter_Oceanic";

        /// <summary>
        /// ew_CircleDigitalSetter_Oceanic
        /// </summary>
        public const string CircleDigitalSetter = "ew_CircleDigitalSetter_Oceanic";

        /// <summary>
        /// ew_AnalogClock11_Oceanic
        /// </summary>
        public const string AnalogClock11 = "ew_AnalogClock11_Oceanic";

        /// <summary>
        /// ew_AnalogClock16_Oceanic
        /// </summary>
        public const string AnalogClock16 = "ew_AnalogClock16_Oceanic";

        /// <summary>
        /// ew_DigitalClock12h_Oceanic
        /// </summary>
        public const string DigitalClock12h = "ew_DigitalClock12h_Oceanic";

        /// <summary>
        /// ew_DigitalClock24h_Oceanic
        /// </summary>
        public const string DigitalClock24h = "ew_DigitalClock24h_Oceanic";

        /// <summary>
        /// ew_Date_Oceanic
        /// </summary>
        public const string Date = "ew_Date_Oceanic";
        
        /// <summary>
        /// ew_VerticalAnalogSetter_Oceanic
        /// </summary>
        public const string VerticalAnalogSetter = "ew_VerticalAnalogSetter_Oceanic";

        /// <summary>
        /// ew_HorizontalAnalogSetter_Oceanic
        /// </summary>
        public const string HorizontalAnalogSetter = "ew_HorizontalAnalogSetter_Oceanic";

        /// <summary>
        /// ew_VerticalDigitalSetter_Oceanic
        /// </summary>
        public const string VerticalDigitalSetter = "ew_VerticalDigitalSetter_Oceanic";

        /// <summary>
        /// ew_HorizontalDigitalSetter_Oceanic
        /// </summary>
        public const string HorizontalDigitalSetter = "ew_HorizontalDigitalSetter_Oceanic";

        /// <summary>
        /// ew_TemperatureSetter8_Oceanic
        /// </summary>
        public const string TemperatureSetter8 = "ew_TemperatureSetter8_Oceanic";
        
        /// <summary>
        /// ew_TemperatureSetter10_Oceanic
        /// </summary>
        public const string TemperatureSetter10 = "ew_TemperatureSetter10_Oceanic";

        /// <summary>
        /// ew_TemperatureSetter14_Oceanic
        /// </summary>
        public const string TemperatureSetter14 = "ew_TemperatureSetter14_Oceanic";
        
        /// <summary>
        /// ew_RoomTemperatureIndicator_Oceanic
        /// </summary>
        public const string RoomTemperatureIndicator = "ew_RoomTemperatureIndicator_Oceanic";

        /// <summary>
        /// ew_VerticalText_Oceanic
        /// </summary>
        public const string VerticalText = "ew_VerticalText_Oceanic";

        /// <summary>
        /// ew_HorizontalText_Oceanic
        /// </summary>
        public const string HorizontalText = "ew_HorizontalText_Oceanic";

        /// <summary>
        /// ew_VerticalTextIndicator_Oceanic
        /// </summary>
        public const string VerticalTextIndicator = "ew_VerticalTextIndicator_Oceanic";

        /// <summary>
        /// ew_HorizontalTextIndicator_Oceanic
        /// </summary>
        public const string HorizontalTextIndicator = "ew_HorizontalTextIndicator_Oceanic";

        /// <summary>
        /// ew_Timer_Oceanic
        /// </summary>
        public const string Timer = "ew_Timer_Oceanic";

        /// <summary>
        /// ew_ValueBlock4_Oceanic
        /// </summary>
        public const string ValueBlock4 = "ew_ValueBlock4_Oceanic";

        /// <summary>
        /// ew_ValueBlock3_Oceanic
        /// </summary>
        public const string ValueBlock3 = "ew_ValueBlock3_Oceanic";

        /// <summary>
        /// ew_ValueBlock2_Oceanic
        /// </summary>
        public const string ValueBlock2 = "ew_ValueBlock2_Oceanic";

        /// <summary>
        /// ew_ValueBlock1_Oceanic
        /// </summary>
        public const string ValueBlock1 = "ew_ValueBlock1_Oceanic";

        /// <summary>
        /// ew_Gauge14_Oceanic
        /// </summary>
        public const string Gauge14 = "ew_Gauge14_Oceanic";

        /// <summary>
        /// ew_Gauge8_Oceanic
        /// </summary>
        public const string Gauge8 = "ew_Gauge8_Oceanic";

        /// <summary>
        /// ew_DynamicBarGraph_Oceanic
        /// </summary>
        public const string DynamicBarGraph = "ew_DynamicBarGraph_Oceanic";

        /// <summary>
        /// ew_BipolarDynamicBarGraph_Oceanic
        /// </summary>
        public const string BipolarDynamicBarGraph = "ew_BipolarDynamicBarGraph_Oceanic";

        /// <summary>
        /// ew_Gauge10_Oceanic
        /// </summary>
        public const string Gauge10 = "ew_Gauge10_Oceanic";

        /// <summary>
        /// ew_PrimarySwitchButton_Oceanic
        /// </summary>
        public const string PrimarySwitchButton = "ew_PrimarySwitchButton_Oceanic";

        /// <summary>
        /// ew_SecondarySwitchButton_Oceanic
        /// </summary>
        public const string SecondarySwitchButton = "ew_SecondarySwitchButton_Oceanic";

        /// <summary>
        /// ew_PrimaryPushButton_Oceanic
        /// </summary>
        public const string PrimaryPushButton = "ew_PrimaryPushButton_Oceanic";

        /// <summary>
        /// ew_SecondaryPushButton_Oceanic
        /// </summary>
        public const string SecondaryPushButton = "ew_SecondaryPushButton_Oceanic";

        #endregion
    }
}
