/*
 * Declares callbacks that report capture, becoming current, leaving current and disposal of an
 * activity context, each with an activation count.
 */
namespace RALROVO.ApplicationModel
{
	public interface IDebugActivityContext
	{
		void OnCapture(bool success, int activationCount, int times);
		void OnAddedToCurrent(int activationCount);
		void OnRemovedFromCurrent(bool reverted, int activationCount);
		void OnDispose(int activationCount, bool wasPresent);
		void OnMadeCurrent(bool added, int activationCount);
	}
}
