namespace RALROVO.Drivers.SscpParser
{
    /// <summary>
    /// Where a PLC is reached: over IP (<see cref="PlcIPEndpoint"/>) or a serial line
    /// (<see cref="PlcSerialEndpoint"/>).
    /// </summary>
    public interface IPlcEndpoint
    {
    }
}
