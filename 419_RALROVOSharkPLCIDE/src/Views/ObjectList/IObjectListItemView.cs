namespace RALROVO.SharkPLC.IDE.Views.ObjectList
{
	/// <summary>
	/// An item of the object list grid (a provider's <see cref="IObjectListProvider"/> FlatView,
	/// looked up under <see cref="ObjectListLookup.ObjectListItem"/>); its callers name no member.
	/// </summary>
	public interface IObjectListItemView
	{
	}
}
