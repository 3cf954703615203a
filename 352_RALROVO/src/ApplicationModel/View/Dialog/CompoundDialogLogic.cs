/*
 * Base for dialogs built from child dialog logics. Subclasses register children with
 * AttachToChild, which relays each child's HasResult changes and property changes to overridable
 * hooks. Disposing the parent disposes every attached child.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Lookup;

namespace RALROVO.ApplicationModel.View.Dialog
{
	public abstract class CompoundDialogLogic<T> : DialogLogicBase<T>
	{
		List<IDialogLogic> m_Children = new List<IDialogLogic>();

		private Boolean m_Disposing = false;

		public CompoundDialogLogic()
		{
		}

		protected void AttachToChild<R>(IDialogLogic<R> child)
		{
			m_Children.Add(child);
			child.HasResultChanged += b => OnChildHasResultChanged(child, b);
			// Replays the child's current state at once, so the subclass hook sees it without
			// waiting for a change.
			OnChildHasResultChanged(child, child.HasResult);
			if (child is INotifyPropertyChanged)
			{
				(child as INotifyPropertyChanged).PropertyChanged += child_OnChildPropertyChanged;
			}
		}

		private void child_OnChildPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (m_Disposing) return;

			OnChildPropertyChanged(sender as IDialogLogic, e);
		}

		protected virtual void OnChildPropertyChanged(IDialogLogic sender, PropertyChangedEventArgs e)
		{ }

		protected virtual void OnChildHasResultChanged(IDialogLogic child, bool currentval)
		{ }

		protected override void OnDisposed()
		{
			// Set before the children are disposed, so property changes they raise while shutting
			// down are not relayed.
			m_Disposing = true;
			foreach (var child in m_Children)
			{
				child.Dispose();
			}
		}

	}
}
