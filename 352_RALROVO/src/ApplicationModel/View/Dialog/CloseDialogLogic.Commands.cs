using System;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.ApplicationModel.View.Dialog
{
	public partial class CloseDialogLogic<T>
	{
		/// <summary>Raised when Close has ended the dialog (its window closes then, as CancelOkDialogLogic).</summary>
		internal event Action Ended;

		/// <summary>Frames the dialog with a Close command that ends it with its current result.</summary>
		public CloseDialogLogic(IDialogLogic<T> current, String closeButtonLabel, bool hideWindowTitleButtons = false)
			: base(current)
		{
			CloseButtonLabel = closeButtonLabel;
			HideWindowTitleButtons = hideWindowTitleButtons;
			CommandList.Add(new RoutedCommandModel<object>(BaseCommands.Close, x =>
			{
				SetResultFrom(Current);
				((IDisposable)this).Dispose();
				Ended?.Invoke();
			}, x => !IsDisposed));
		}
	}
}
