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
        IgnoreRetainMessages
    }
}
