namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client
{
    /// <summary>
    /// valid values of names
    /// </summary>
    public enum ExportNames
    {
        /// <summary>
        /// Explicit numbers stay fixed if members are reordered.
        /// </summary>
        Description = 0,
        Name = 1,
        Automatic = 2
    }
}
