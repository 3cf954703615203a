using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;

using RALROVO.Core.UndoRedo;
using RALROVO.DataModel.UndoRedo;
using RALROVO.DataModel.PropertyGridViews;
using RALROVO.DataModel.WrapperViews;
using RALROVO.DataModel;

namespace RALROVO.AlarmServer.Messaging.DataModel
{
    /// <summary>
    /// Base view for configuration pieces
    /// </summary>
    public class ConfigurationCollectionNamedView :  DataModelCollectionNamedView
        ,IWeakEventListener
    {
        #region Private members
        private bool m_HasError;
        private string m_Errors;
        private Visibility m_ErrorVisibility;
        #endregion

        #region Public properties
        /// <summary>
        /// Gets the related configuration model.
        /// </summary>
        protected readonly ConfigurationModel ConfigurationModel;
        /// <summary>
        /// Gets the configuration document.
        /// </summary>
        public ConfigurationDocument Document 
        {
            get
            {
                // The document is found through the model's Context; a null model or a context of
                // another type both give null.
                return (this.ConfigurationModel != null
                            ?this.ConfigurationModel.Context:null) as ConfigurationDocument; 
            }
        }
        /// <summary>
        /// Gets the validation visitor.
        /// </summary>
		public ValidationVisitor Validation 
        {
			get
			{
				return Document==null?null:Document.Validation;
			}
		}
        /// <summary>
        /// Gets or sets a value indicating whether this instance has a validation error.
        /// </summary>
        /// <value><c>true</c> if this instance has a validation error; otherwise, <c>false</c>.</value>
        public bool HasError
        {
            get
            {
                return m_HasError;	
            }
            set
            {
                m_HasError = value;
                // Setting HasError also sets ErrorVisibility, so the error icon follows the flag
                // without a separate update.
                ErrorVisibility = m_HasError ? Visibility.Visible : Visibility.Collapsed;
                RaisePropertyChanged("HasError");
            }
        }
        /// <summary>
        /// Gets or sets a description of all the errors contained.
        /// </summary>
        /// <value>The description of the error.</value>
        public string Errors
        {
            get
            {
                return m_Errors;
            }
            set
            {
                m_Errors = value;
                RaisePropertyChanged("Errors");
            }
        }
        /// <summary>
        /// Gets or sets the visibility of the error icon in the user interface.
        /// </summary>
        /// <value>The visibility of the error icon.</value>
        public Visibility ErrorVisibility
        {
            get
            {
                return m_ErrorVisibility;
            }
            set
            {
                m_ErrorVisibility = value;
                RaisePropertyChanged("ErrorVisibility");
            }
        }
        #endregion
        #region Ctor

        public ConfigurationCollectionNamedView(ConfigurationModel cfmodel,IEnumerable collection)
            :base(collection)
        {
            this.ConfigurationModel = cfmodel;
            // When there is no document yet, no listener is registered, and this view never reacts
            // to later validation changes.
            if (Validation != null)
            {
                // A weak listener lets the validation visitor, which outlives the views, hold no
                // strong reference to this view.
                PropertyChangedEventManager.AddListener
                            (Validation, this, "ValidationVisitor");
            }
        }
        #endregion

        #region Event handling
        /// <summary>
        /// Called when state of validation has changed.
        /// </summary>
        protected virtual void OnValidationChanged()
        {
            if (Validation == null) { return; }
            // The flag and text are cleared first, so a view whose children became valid shows no
            // stale error.
            HasError = false;
            Errors = null;
            foreach (var i in Items)
            {
                // Each item's error state is read from its "defaultview" view; items without such
                // a view are skipped.
                var nd = ViewsManager.CurrentManager.GetNamedViewFor("defaultview", i) as ViewBase;
                if (nd == null) { continue; }
                if (nd.ErrorSet.Count > 0)
                {
                    HasError = true;
                    Errors = Resources.ControlResources.ChildrenErrorPresenceMsg;
                    // The first child with errors is enough to show the summary message, so the
                    // scan stops there.
                    return;
                }
            }
        }


        #endregion

        #region Implementation of IWeakEventListener
        /// <summary>
        /// Receives events from the centralized event manager.
        /// </summary>
        /// <param name="managerType">The type of the <see cref="T:System.Windows.WeakEventManager"/> calling this method.</param>
        /// <param name="sender">Object that originated the event.</param>
        /// <param name="e">Event data.</param>
        /// <returns>
        /// true if the listener handled the event. It is considered an error by the <see cref="T:System.Windows.WeakEventManager"/> handling in WPF to register a listener for an event that the listener does not handle. Regardless, the method should return false if it receives an event that it does not recognize or handle.
        /// </returns>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            var res = false;
            //We are currently not able to define our own PropertyChanged event
            //by inheriting from INotifyPropertyChanged.
            //So we need to register to the static manager.
            if (managerType == typeof(PropertyChangedEventManager))
            {
                // Any property change on the visitor triggers a full rescan of the children.
                OnValidationChanged();
                res = true;
            }
            return res;
        }
        #endregion
    }
}
