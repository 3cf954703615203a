/*
 * Maps a target object to the objects used for property get and set.
 */
namespace RALROVO.SharkPLC.IDE.Definitions
{
	public interface IPropertyTargetHandler
	{
		object GetSetTarget(object target);
		object GetGetTarget(object target);
	}
}
