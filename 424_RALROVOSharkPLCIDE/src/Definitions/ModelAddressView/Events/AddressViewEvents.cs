using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.Events
{
	/// <summary>
	/// Events used for communication within the address view
	/// </summary>
	public static class AddressViewEvents
	{
		/// <summary>
		/// Event raised when the <see cref="AddressViewMode"/> has changed
		/// </summary>
		public static readonly EventDefinition<(AddressViewMode mode, Item[] items)> AddressViewModeEvent = new EventDefinition<(AddressViewMode, Item[])>();
	}
}
