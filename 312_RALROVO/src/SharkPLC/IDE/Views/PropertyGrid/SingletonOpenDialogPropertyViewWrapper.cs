/*
 * Adds a property-grid command that opens a dialog built by a caller-supplied factory and hands
 * the dialog's result or cancellation to caller callbacks. Either way, the shown value is then
 * refreshed. A captured flag stops a second dialog from opening while one is still showing.
 */
using System;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;


namespace RALROVO.SharkPLC.IDE.Views.PropertyGrid
{
	public class SingletonOpenDialogPropertyViewWrapper<T, Td> : OpenDialogPropertyViewWrapper<T>
	{
		public RoutedCommandModel<object> OpenDialogCommand { get; private set; }

		public SingletonOpenDialogPropertyViewWrapper(SimplePropertyView<T> view, bool isWrappedItemEditable, Func<object, SimplePropertyGridRules<T>, IDialogLogic<Td>> dialogFactory, Action<object, SimplePropertyGridRules<T>, Td> onResult, Action<object, SimplePropertyGridRules<T>> onCancel, string title, string okButtonLabel = null, string cancelButtonLabel = null, bool invokeDirectly = false)
			: base(view)
		{
			// Both lambdas share this flag. It goes false when a dialog opens and back to true
			// only inside the OK or cancel callback, so clicks while a dialog is open do nothing.
			var dialogFinished = true;

			OpenDialogCommand = new RoutedCommandModel<object>(OpenDialogPropertyViewWrapperCommands.OpenDialog,
				_ =>
				{
					if (dialogFinished)
					{
						// A null or empty title falls back to the translated "Edit" followed by
						// the property's display name.
						var finalTitle = string.IsNullOrEmpty(title) ? GT._("Edit") + " " + DisplayName : title;
						dialogFinished = false;

						dialogFactory(WrappedItem, Rules).Show(finalTitle, result =>
						{
							onResult(WrappedItem, Rules, result);
							RefreshValue();
							dialogFinished = true;
						}, () =>
						{
							onCancel(WrappedItem, Rules);
							RefreshValue();
							dialogFinished = true;
						}, okButtonLabel, cancelButtonLabel, invokeDirectly);
					}
				},
				_ => IsWritable);

			CommandList.AddRange(new[] {OpenDialogCommand});
		}
	}
}
