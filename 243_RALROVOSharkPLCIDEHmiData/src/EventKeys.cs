/*
 * String keys naming events; only the left-down event is defined.
 */
namespace RALROVO.SharkPLC.IDE.HmiData
{
	public static class EventKeys
	{
		public const string OnLeftDown = "onLeftDown";
	}
}
