namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    public enum SscpDeviceEndPoint
    {
        /// <summary>
        /// Chooses which service on the device an SSCP connection is opened for.
        /// </summary>
        HwConfiguration,
        Deploy,
        Custom,
        // The terminal's assigned device (284): not chosen yet (its solution events make it HwConfiguration
        // once the device refers to a data source), through the link protocol, straight to a data source, through a proxy
        Default,
        Link,
        Direct,
        Proxy
    }
}
