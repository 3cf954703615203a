namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.JC
{
    /// <summary>
    /// Indicates protocol enumeration
    /// </summary>
    public enum ProtocolKind
    {
        /// <summary>
        /// As the first member, N2Bus is the enum's default value.
        /// </summary>
        N2Bus,
        N2Open,
        // The driver's name for the other variant (its summary: "N2Exernal and N2Open").
        N2Exernal = N2Bus
    }

}
