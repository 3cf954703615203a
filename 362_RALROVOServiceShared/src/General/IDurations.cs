/*
 * Contract for accumulating elapsed milliseconds under an action title.
 */
namespace RALROVO.Service.Shared.General
{
    public interface IDurations
    {
        void DurationInc(string actionTitle, long elapsedMilliseconds);
    }
}
