using System;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Lookup;

namespace RALROVO.ApplicationModel.View.Dialog
{
	/// <summary>
	/// Base dialog logic: holds the result and the closeable flag, and registers itself as
	/// "IDialog" in a child of the modules lookup for as long as it lives.
	/// </summary>
	public abstract class DialogLogicBase<T> : ViewModelBase, IDialogLogic<T>
	{
		/// <summary>
		/// Informs the parent frame about this being 
		/// closeable.
		/// </summary>
		private bool m_HasResult;
		/// <summary>
		/// Resulting value of this instance
		/// if a user input resulted in a closeable
		/// state.
		/// </summary>
		private T m_Result;

		/// <summary>
		/// Is true for shut down view-models.
		/// </summary>
		private volatile bool m_Disposed = false;
		
		/// <summary>
		/// This instance's very own lookup. This will be the one
		/// connected to the parent frame, thus retrieving any
		/// services buislt from requests made in this instance.
		/// </summary>
		private LookupBase m_Lookup;

		/// <summary>
		/// ModulesLookup created for UI context targeted services.
		/// </summary>
		private LookupBase m_ModulesLookup;

		public bool IsDisposed
		{
			get { return m_Disposed; }
		}

		public bool HasResult
		{
			get { return m_HasResult; }
			protected set
			{
				this.DoPropertyChange(ref m_HasResult, () => HasResult, value); 
			}
		}

		public virtual T Result
		{
			get
			{
				return m_Result;
			}
			protected set 
			{
				this.DoPropertyChange( ref m_Result, () => Result, value ); 
			}
		}

		bool ApplicationModel.Infrastructure.IDialogLogic<T>.HasResult
		{
			get { return HasResult; }
		}

		T ApplicationModel.Infrastructure.IDialogLogic<T>.Result
		{
			get { return Result; }
		}

		public event Action<bool> HasResultChanged;

		public DialogLogicBase()
		{
			ContextsList.Add(this);

			m_Lookup = GlobalContext.LookupManager.GetLookup(this, x => new CompositeLookup());

			// A fresh lookup carrying "IDialog" is added to ModulesLookup, which is how the close
			// and cancel wrappers find open dialogs.
			m_ModulesLookup = GlobalContext.LookupManager.GetNewLookup(this, x => new CompositeLookup());
			m_ModulesLookup.SetValue("IDialog", this);
			GlobalContext.LookupManager.ModulesLookup.AddChild(m_ModulesLookup);

			// Turns HasResult property changes into the HasResultChanged event.
			PropertyChanged += (x, args) =>
				{
					if (args.PropertyName == "HasResult" && HasResultChanged != null)
					{
						HasResultChanged(HasResult);
					}
				};
		}

		/// <summary>
		/// Result is copied before HasResult so listeners never see HasResult true with the old
		/// result.
		/// </summary>
		protected void SetResultFrom( IDialogLogic<T> other )
		{
			Result = other.Result;
			HasResult = other.HasResult;
		}


		protected virtual void OnDisposed()
		{
		}

		protected virtual void OnDisposing()
		{
		}

		/// <summary>
		/// Runs only once; the flag is set first so a call made during disposal returns at once.
		/// </summary>
		void IDisposable.Dispose()
		{
			if (m_Disposed)
				return;
			m_Disposed = true;

			OnDisposing();

			// Taken out of the lookup before OnDisposed so a subclass that disposes all "IDialog"
			// entries does not reach this one again.
			GlobalContext.LookupManager.ModulesLookup.RemoveChild(m_ModulesLookup);

			OnDisposed();
		}
	}
}
