/*
 * Assigned-properties editor for KBUS items over the given targets, with a default view key.
 */
namespace RALROVO.SharkPLC.IDE.Views
{
	class KbusEditor : AssignedPropertiesEditor<AssignedPropertiesKbusItemEditor>
	{
		public const string DefaultViewKey = "AssignableProperties_KBUS";

		public KbusEditor(object[] targets)
			: base(targets)
		{
		}
	}
}
