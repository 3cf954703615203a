namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Diehl
{
    #region DataType

    /// <summary>
    /// Stored in XML by name, so member names must stay stable.
    /// </summary>
    public enum DataType 
    {
        STRING,
        NUMBER,
        // The name the editor's tables (046) use.
        Analog = NUMBER
    }

    #endregion
}
