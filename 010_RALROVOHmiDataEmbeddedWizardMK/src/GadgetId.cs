namespace RALROVO.HmiData.EmbeddedWizard.MK;

/// <summary>
/// Gadget type codes written as the first block of a gadget. The numbers are the literal type
/// codes the MK gadget classes of the same name pass to their base. The codes of the gadgets
/// that only the Oceanic set has (from Gauge8 on) are not known: the numbers given them here,
/// from 45 up, are placeholders.
/// </summary>
public enum GadgetId
{
    AutoMode = 2,
    LinkButton = 3,
    BarDigitalSetter = 5,
    CircleDigitalSetter = 6,
    AnalogClock11 = 7,
    AnalogClock16 = 8,
    DigitalClock24h = 9,
    DigitalClock12h = 10,
    Date = 11,
    VerticalAnalogSetter = 12,
    HorizontalAnalogSetter = 13,
    VerticalDigitalSetter = 14,
    HorizontalDigitalSetter = 15,
    RoomTemperatureIndicator = 17,
    VerticalText = 20,
    HorizontalText = 21,
    VerticalTextIndicator = 22,
    HorizontalTextIndicator = 23,
    Timer = 24,
    ValueBlock4 = 25,
    ValueBlock3 = 26,
    ValueBlock2 = 27,
    ValueBlock1 = 28,
    DynamicBarGraph = 37,
    BipolarDynamicBarGraph = 38,
    Gauge8 = 45,
    Gauge10,
    Gauge14,
    TemperatureSetter8,
    TemperatureSetter10,
    TemperatureSetter14,
    PrimaryButton,
    SecondaryButton,
    PushPrimaryButton,
    PushSecondaryButton,
    PrimarySwitchButton,
    SecondarySwitchButton,
    ScreenSaver
}
