/*
 * Reports elapsed milliseconds under an action title to an implementation.
 */
namespace RALROVO.Service.Shared.General.Obsolete;

public interface IDurations
{
  void DurationInc(string actionTitle, long elapsedMilliseconds);
}
