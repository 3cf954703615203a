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
        N2Open
    }

}
