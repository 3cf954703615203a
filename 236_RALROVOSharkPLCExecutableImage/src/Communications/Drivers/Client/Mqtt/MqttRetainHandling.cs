namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Mqtt
{
    /// <summary>
    /// The numeric values 0, 1 and 2 follow the declaration order, so reordering the members
    /// changes any stored setting.
    /// </summary>
    public enum MqttRetainHandling : byte
    {
        AllMessages,
        OnlyNewMessages,
        IgnoreRetainMessages,

        // the MQTT module's (315) names: retained messages sent at every subscription (its default), only at a new
        // one, never
        AlwaysSend = AllMessages,
        AcceptAll = AllMessages,
        AcceptNew = OnlyNewMessages,
        Ignore = IgnoreRetainMessages
    }
}
