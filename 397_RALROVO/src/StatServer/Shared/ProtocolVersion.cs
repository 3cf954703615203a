namespace RALROVO.StatServer.Shared
{
    /// <summary>
    /// Values are the protocol numbers; StatisticsService always creates clients with VERSION_FIVE.
    /// </summary>
    public enum ProtocolVersion: uint
    {
        VERSION_ONE = 1u,
        VERSION_TWO = 2u,
        VERSION_THREE = 3u,
        VERSION_FOUR = 4u,
        VERSION_FIVE = 5u,
    }
}
