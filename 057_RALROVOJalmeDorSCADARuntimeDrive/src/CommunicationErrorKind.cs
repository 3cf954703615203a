namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Fronius
{
    /// <summary>
    /// Kinds of failure while communicating: link errors or a value in an unexpected encoding.
    /// </summary>
    public enum CommunicationErrorKind
    {
        LinkLayerError,
        UnexpectedValueEncodingError
    }
}
