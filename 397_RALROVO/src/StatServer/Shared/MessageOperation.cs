/*
 * Lists the operations a statistics entry can carry, valued 0 to 10; SET_ACTUAL is the default
 * used by SendServiceValue.
 */
namespace RALROVO.StatServer.Shared
{
    public enum MessageOperation : uint
    {
        MIN = 0,
        MAX = 1,
        RATE = 2,
        INCREMENT = 3,
        SET_ACTUAL = 4,
        RATE_UNIQUE = 5,
        RATE_MAX = 6,
        RATE_AVERAGE = 7,
        RATE_MEDIAN = 8,
        RATE_WEIGHTEDAVERAGE = 9,
        RATE_LOSSRATE = 10
    }
}
