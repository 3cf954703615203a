using System;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.ApplicationModel.View.Dialog
{
	public partial class CancelOkDialogLogic<T>
	{
		/// <summary>Raised when OK or Cancel has ended the dialog (its window closes then).</summary>
		internal event Action Ended;

		/// <summary>
		/// Frames the dialog with OK (enabled while it has a result; takes the result and ends
		/// the dialog) and Cancel (ends it without a result).
		/// </summary>
		public CancelOkDialogLogic(IDialogLogic<T> current, String okButtonLabel, String cancelButtonLabel)
			: base(current)
		{
			OkButtonLabel = okButtonLabel;
			CancelButtonLabel = cancelButtonLabel;
			CommandList.Add(new RoutedCommandModel<object>(BaseCommands.Ok, x =>
			{
				SetResultFrom(Current);
				((IDisposable)this).Dispose();
				Ended?.Invoke();
			}, x => Current.HasResult && !IsDisposed));
			CommandList.Add(new RoutedCommandModel<object>(BaseCommands.Cancel, x =>
			{
				HasResult = false;
				((IDisposable)this).Dispose();
				Ended?.Invoke();
			}, x => !IsDisposed));
		}
	}
}
