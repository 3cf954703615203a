/*
 * Dialog logic that wraps a view model and attaches the view's lookup as a child of this dialog's
 * own lookup.
 */
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.ApplicationModel.View.Dialog
{
	public class ViewWrapperDialogLogic<T> : DialogLogicBase<T>
	{
		public IViewModel View { get; private set; }

		public ViewWrapperDialogLogic(IViewModel view)
		{
			View = view;

			ApplicationModel.Infrastructure.GlobalContext.LookupManager.GetLookup(this).AddChild(ApplicationModel.Infrastructure.GlobalContext.LookupManager.GetLookup(View));
		}

	}
}
