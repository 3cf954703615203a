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
        WriteOnly
    }

    public enum FroniusDeviceType
    {
        InterfaceCard,
        Inverter,
        SensorCard
    }
}
