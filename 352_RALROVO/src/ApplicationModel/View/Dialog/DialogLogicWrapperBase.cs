using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.ApplicationModel.View.Dialog
{
	/// <summary>
	/// A dialog framing another dialog logic (the one shown inside it, Current): it takes the
	/// inner dialog's result whenever the inner one's HasResult changes.
	/// </summary>
	public abstract class DialogLogicWrapperBase<T> : DialogLogicBase<T>
	{
		protected DialogLogicWrapperBase(IDialogLogic<T> current)
		{
			Current = current;
			Current.HasResultChanged += Current_HasResultChanged;
			SetResultFrom(Current);
		}

		/// <summary>The dialog logic shown inside this one.</summary>
		public IDialogLogic<T> Current { get; private set; }

		private void Current_HasResultChanged(bool currentValue)
		{
			SetResultFrom(Current);
			OnCurrentHasResultChanged(currentValue);
		}

		protected virtual void OnCurrentHasResultChanged(bool currentValue)
		{
		}
	}
}
