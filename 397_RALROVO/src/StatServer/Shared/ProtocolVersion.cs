/*
 * Numbers the wire protocol versions one to five, with aliases sharing the values of versions two
 * to five; StatisticsService always builds its client with VERSION_FIVE.
 */
namespace RALROVO.StatServer.Shared
{
    public enum ProtocolVersion: uint
    {
        VERSION_ONE = 1u,
        VERSION_TWO = 2u,
        VERSION_THREE = 3u,
        VERSION_FOUR = 4u,
        VERSION_FIVE = 5u,

        // The names Message uses for the same versions.
        ProtocolVersion_2 = VERSION_TWO,
        ProtocolVersion_3 = VERSION_THREE,
        ProtocolVersion_4 = VERSION_FOUR,
        ProtocolVersion_5 = VERSION_FIVE,
    }
}
