namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Mqtt
{
    /// <summary>
    /// This is stored as a byte, so new members must stay at 255 or below. None is zero, the
    /// default.
    /// </summary>
    public enum MqttContentType : byte
    {
        None,
        Text,
        Json,
        Xml,
        Raw,

        // the MQTT module's (315) default: the payload published as it is, with no content type marked
        AsIs = None
    }
}
