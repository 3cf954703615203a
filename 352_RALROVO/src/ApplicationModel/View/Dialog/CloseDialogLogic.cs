/*
 * Adds a close-button label and a title-button hiding flag to a wrapped dialog logic; disposal
 * also disposes every "IDialog" dialog logic in the UI context lookup.
 */
using System;
using System.Linq;
using RALROVO.Core.Utility;
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.ApplicationModel.View.Dialog
{
	public partial class CloseDialogLogic<T> : DialogLogicWrapperBase<T>, ICommandable, ICloseDialogLogic
	{
		public String CloseButtonLabel { get; private set; }

		public bool HideWindowTitleButtons { get; private set; }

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
