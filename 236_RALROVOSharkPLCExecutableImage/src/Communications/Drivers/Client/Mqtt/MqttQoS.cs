namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Mqtt
{
    /// <summary>
    /// The member order gives the QoS levels 0, 1 and 2, so the numeric value equals the level.
    /// </summary>
    public enum MqttQoS : byte
    {
        QoS0,
        QoS1,
        QoS2,

        // the MQTT module's (315) names of the levels
        AtMostOnce = QoS0,
        AtLeastOnce = QoS1,
        ExactlyOnce = QoS2
    }
}
