namespace RALROVO.Drivers.SscpClient
{
    /// <summary>
    /// The settings a <see cref="SharkClient{T}"/> connects with (TCP, UDP or serial).
    /// </summary>
    public interface IConnectionParameters
    {
    }
}
