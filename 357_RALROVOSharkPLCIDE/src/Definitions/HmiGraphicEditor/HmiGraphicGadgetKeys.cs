/*
 * Holds the string keys that identify each graphic gadget type, one public constant per type.
 * Being const, each value is copied into the calling code at build time, so a change here reaches
 * other assemblies only after they are rebuilt.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    public static class HmiGraphicGadgetKeys
    {
        public const string Image = "image";
        public const string ValueIndicator = "valueindicator";
        public const string AnalogSetter = "analogsetter";
        public const string DigitalIndicator = "digitalindicator";
        public const string DigitalSetter = "digitalsetter";
        public const string DigitalSetterComboBox = "digitalsettercombobox";
        public const string DigitalSetterButtons = "digitalsetterbuttons";
        public const string Text = "text";
        public const string Alarm = "alarm";
        public const string AlarmPoint = "alarmpoint";
        /// <summary>
        /// The Link key's value is "button", not "link", so code comparing against this constant
        /// matches the string "button".
        /// </summary>
        public const string Link = "button";
        public const string Chart = "chart";
        public const string TimeProgramInt = "tpgint";
        public const string TimeProgramBool = "tpgbool";
        public const string TimeProgramReal = "tpgreal";
        /// <summary>
        /// From here on most values use camelCase, so under an ordinal comparison
        /// "datetimeindicator" would not equal this key and the exact casing matters.
        /// </summary>
        public const string DateTimeIndicator = "dateTimeIndicator";
        public const string DateTimeSetter = "dateTimeSetter";
        public const string Slider = "slider";
        public const string ProgressBar = "progressBar";
        public const string TextSetter = "textSetter";
        public const string AnalogMeter = "analogMeter";
        public const string GadgetGrouping = "gadgetGrouping";
        public const string Template = "gadgetTemplate";
        public const string Popup = "popup";
        public const string Rectangle = "rectangle";
    }
}
