namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    public enum SscpDeviceEndPoint
    {
        /// <summary>
        /// Chooses which service on the device an SSCP connection is opened for.
        /// </summary>
        HwConfiguration,
        Deploy,
        Custom
    }
}
