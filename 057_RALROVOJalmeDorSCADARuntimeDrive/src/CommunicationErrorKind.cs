namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Fronius
{
    /// <summary>
    /// Kinds of failure while communicating: link errors or a value in an unexpected encoding.
    /// </summary>
    public enum CommunicationErrorKind
    {
        LinkLayerError,
        UnexpectedValueEncodingError,
        // The state 057 asks for before it updates an item.
        NoError
    }
}
