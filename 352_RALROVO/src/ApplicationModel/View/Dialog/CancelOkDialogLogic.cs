/*
 * Adds OK and Cancel labels to a wrapped dialog logic. When the current result availability
 * changes, it posts a WPF command requery to the UI context. On disposal it disposes every dialog
 * logic found under "IDialog" in the UI context lookup.
 */
using System;
using System.Linq;
using System.Windows.Input;
using RALROVO.Core.Utility;

using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.ApplicationModel.View.Dialog
{
	public partial class CancelOkDialogLogic<T> : DialogLogicWrapperBase<T>, ICommandable
	{
		public String OkButtonLabel { get; private set; }
		public String CancelButtonLabel { get; private set; }

		protected override void OnCurrentHasResultChanged(bool currentValue)
		{
			GlobalContext.UIContext.Post(_ => System.Windows.Input.CommandManager.InvalidateRequerySuggested(), null);
		}

		protected override void OnDisposing()
		{
		}

		protected override void OnDisposed()
		{
			foreach (var dialog in GlobalContext.LookupManager.UIContextLookup["IDialog"]
				.OfType<IDialogLogic>()
				.ToArray())
			{
				dialog.Dispose();
			}
		}
	}
}
