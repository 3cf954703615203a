/*
 * Adds to a simple property view an edit command that opens one dialog at a time for the wrapped
 * item. The caller's factory builds the dialog logic from the wrapped item and the grid rules, and
 * its Show call gets a title plus result and cancel callbacks. Each callback first hands the item
 * and rules, plus the dialog value on a result, to the caller's handler. It then refreshes the
 * displayed value and finally reopens the command for the next dialog. The command can only
 * execute while the property is writable.
 */
using System;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;

namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
  /// <summary>
  /// T is the wrapped property type, and Td is the type of value the dialog passes to the result
  /// handler.
  /// </summary>
  public class SingletonOpenDialogPropertyViewWrapper<T, Td> : OpenDialogPropertyViewWrapper<T>
  {
    public RoutedCommandModel<object> OpenDialogCommand { get; private set; }

    public SingletonOpenDialogPropertyViewWrapper(SimplePropertyView<T> view,
                                                  bool isWrappedItemEditable,
                                                  Func<object, SimplePropertyGridRules<T>, IDialogLogic<Td>> dialogFactory,
                                                  Action<object, SimplePropertyGridRules<T>, Td> onResult,
                                                  Action<object, SimplePropertyGridRules<T>> onCancel,
                                                  string title,
                                                  string okButtonLabel = null,
                                                  string cancelButtonLabel = null,
                                                  bool invokeDirectly = false,
                                                  // The dialog window's size and resizing that 159's callers give; the
                                                  // dialog layer (DialogLogicExtension.Show) takes no window parameters, so none applies
                                                  RALROVO.ApplicationModel.View.Dialog.WindowParameters windowParameters = null) : base(view)
    {
      // The execute lambda and both callbacks share this flag through closure, one flag per
      // wrapper instance; true means no dialog from this wrapper is open.
      var dialogFinished = true;

      OpenDialogCommand = new RoutedCommandModel<object>(OpenDialogPropertyViewWrapperCommands.OpenDialog,
                                                         x =>
                                                         {
                                                           // Executing again while a dialog is still open does
                                                           // nothing, so repeated clicks never stack dialogs.
                                                           if (dialogFinished)
                                                           {
                                                             // A null or empty title falls back to the translated
                                                             // word for Edit followed by the display name; for
                                                             // example, DisplayName "Speed" gives "Edit Speed" in
                                                             // English.
                                                             var dialogTitle = string.IsNullOrEmpty(title) ? $"{GT._("Edit")} {DisplayName}" : title;
                                                             // The flag is cleared before Show, so a callback
                                                             // that runs before Show returns still ends with the
                                                             // flag back at true; clearing it after Show would
                                                             // leave the command locked.
                                                             dialogFinished = false;
                                                             dialogFactory(WrappedItem, Rules).Show(dialogTitle, 
                                                                                                    result => 
                                                                                                    {
                                                                                                      onResult(WrappedItem, Rules, result);
                                                                                                      // The refresh comes after the handler so the grid
                                                                                                      // shows whatever the handler wrote, and the flag
                                                                                                      // resets only after both have run.
                                                                                                      RefreshValue();
                                                                                                      dialogFinished = true;
                                                                                                    }, 
                                                                                                    () =>
                                                                                                    {
                                                                                                      onCancel(WrappedItem, Rules);
                                                                                                      // The cancel path refreshes too, so any change the
                                                                                                      // cancel handler made to the item is shown.
                                                                                                      RefreshValue();
                                                                                                      dialogFinished = true;
                                                                                                    },
                                                                                                    okButtonLabel,
                                                                                                    cancelButtonLabel,
                                                                                                    invokeDirectly);
                                                           }
                                                         },
                                                         x => IsWritable);

      // Adding the command to CommandList makes it part of the wrapper's command set alongside the
      // base wrapper's commands.
      CommandList.AddRange(OpenDialogCommand);
    }
  }
}
