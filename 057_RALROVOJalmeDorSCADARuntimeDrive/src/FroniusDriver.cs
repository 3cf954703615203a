namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Fronius
{
    /// <summary>
    /// Stored in XML by member name, so renaming members breaks loading of saved settings.
    /// </summary>
    public enum ValueKind
    {
        SignedFloat16,
        UnsignedFloat16,
        Byte,
        Identification,
        WriteOnly,
        // The device tools' (191) names: measured numbers, signed sensor values, the device's
        // identification codes, the status byte and the written limits.
        Number = UnsignedFloat16, Decimal = SignedFloat16, AsciiCode = Identification, StatusCode = Byte, Threshold = WriteOnly
    }

    public enum FroniusDeviceType
    {
        InterfaceCard,
        Inverter,
        SensorCard,
        // The models the device tools (191) let the user pick; the address keeps the name.
        Inverter_1phase, IG, Symo, Symo_Plus, Meter
    }
}
