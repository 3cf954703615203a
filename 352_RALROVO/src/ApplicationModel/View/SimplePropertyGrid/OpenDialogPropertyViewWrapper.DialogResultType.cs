/*
 * Generic form of the dialog-opening property wrapper for dialogs whose logic yields a Td. Each
 * constructor builds OpenCommand as a DelegateCommand that calls the factory and shows its dialog
 * through DialogLogicExtension.Show. The dialog is titled with the given title, or a translated
 * "Edit" followed by DisplayName. On OK the optional onResult runs with WrappedItem, Rules and the
 * result; on cancel onCancel runs with WrappedItem and Rules. Both paths then call RefreshValue,
 * so the grid shows the current value. The command can execute only while IsWritable holds.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using Microsoft.Practices.Composite.Presentation.Commands;
using System;

namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
    /// <summary>
    /// Td is the dialog's result type; T goes to the base wrapper and its SimplePropertyGridRules.
    /// </summary>
    public class OpenDialogPropertyViewWrapper<T, Td> : OpenDialogPropertyViewWrapper<T>
    {
    	/// <summary>
    	/// The factory takes no arguments and is called each time the command executes, not at
    	/// construction; labels left unset reach Show as " ???".
    	/// </summary>
    	public OpenDialogPropertyViewWrapper(object target, SimplePropertyGridRules<T> rules, Func<IDialogLogic<Td>> dialogFactory, string invokeLabel = "", string title = "", string displayName = " ???", Action<object, SimplePropertyGridRules<T>, Td> onResult = null, Action<object, SimplePropertyGridRules<T>> onCancel = null, string okButtonLabel = " ???", string cancelButtonLabel = " ???", bool invokeDirectly = false)
    	    : base(target, rules, invokeLabel, displayName)
    	{
    	    // Title example: an empty title and a DisplayName of "Port" give the translated
    	    // "Edit", a space, then "Port".
    	    OpenCommand = new DelegateCommand<object>(
    	        x => DialogLogicExtension.Show<Td>(
    	            dialogFactory(),
    	            string.IsNullOrEmpty(title) ? GT._("Edit") + " " + DisplayName : title,
    	            result => { if (onResult != null) onResult(WrappedItem, Rules, result); RefreshValue(); },
    	            () => { if (onCancel != null) onCancel(WrappedItem, Rules); RefreshValue(); },
    	            okButtonLabel, cancelButtonLabel, invokeDirectly),
    	        x => IsWritable);
    	}
    	/// <summary>
    	/// Same as above, except the factory receives the wrapped target and rules so the dialog
    	/// can start from the current value.
    	/// </summary>
    	/// <summary>
    	/// The form of OpenDialogPropertyViewWrapper&lt;T&gt; (a wrapped view, editable or not) for a dialog
    	/// yielding a Td (424's Modbus server variable mapping calls it); canOpen, when given, also decides whether the
    	/// dialog can be opened for the wrapped item (320's template rules).
    	/// </summary>
    	public OpenDialogPropertyViewWrapper(SimplePropertyView<T> view, bool isWrappedItemEditable, Func<object, SimplePropertyGridRules<T>, IDialogLogic<Td>> dialogFactory, Action<object, SimplePropertyGridRules<T>, Td> onResult, Action<object, SimplePropertyGridRules<T>> onCancel, string title, string okButtonLabel = null, string cancelButtonLabel = null, bool invokeDirectly = false, Func<object, SimplePropertyGridRules<T>, bool> canOpen = null)
    	    : base(view)
    	{
    	    // This overload wraps an existing SimplePropertyView and records whether that view may
    	    // be edited.
    	    IsWrappedViewEditable = isWrappedItemEditable;
    	    // A null canOpen leaves IsWritable alone to decide; a given canOpen is evaluated only
    	    // when IsWritable is true. The null-conditional calls behave as the explicit null
    	    // checks of the other overloads.
    	    OpenCommand = new DelegateCommand<object>(
    	        x => DialogLogicExtension.Show<Td>(
    	            dialogFactory(WrappedItem, Rules),
    	            string.IsNullOrEmpty(title) ? GT._("Edit") + " " + DisplayName : title,
    	            result => { onResult?.Invoke(WrappedItem, Rules, result); RefreshValue(); },
    	            () => { onCancel?.Invoke(WrappedItem, Rules); RefreshValue(); },
    	            okButtonLabel, cancelButtonLabel, invokeDirectly),
    	        x => IsWritable && (canOpen == null || canOpen(WrappedItem, Rules)));
    	}
    	/// <summary>
    	/// Takes the target and rules like the first overload, but its factory gets WrappedItem and
    	/// Rules as they stand when the command runs.
    	/// </summary>
    	public OpenDialogPropertyViewWrapper(object target, SimplePropertyGridRules<T> rules, Func<object, SimplePropertyGridRules<T>, IDialogLogic<Td>> dialogFactory, string invokeLabel = "", string title = "", string displayName = " ???", Action<object, SimplePropertyGridRules<T>, Td> onResult = null, Action<object, SimplePropertyGridRules<T>> onCancel = null, string okButtonLabel = " ???", string cancelButtonLabel = " ???", bool invokeDirectly = false)
    	    : base(target, rules, invokeLabel, displayName)
    	{
    	    OpenCommand = new DelegateCommand<object>(
    	        x => DialogLogicExtension.Show<Td>(
    	            dialogFactory(WrappedItem, Rules),
    	            string.IsNullOrEmpty(title) ? GT._("Edit") + " " + DisplayName : title,
    	            result => { if (onResult != null) onResult(WrappedItem, Rules, result); RefreshValue(); },
    	            () => { if (onCancel != null) onCancel(WrappedItem, Rules); RefreshValue(); },
    	            okButtonLabel, cancelButtonLabel, invokeDirectly),
    	        x => IsWritable);
    	}
    }
}
