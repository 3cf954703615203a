/*
 * Base for a data-grid cell editor tied to one named property of a target view model, offering a
 * display string, an editor view model and an error flag. The constructor subscribes to the
 * target's HasErrors notifications and checks errors once right away, so the flag is correct
 * before any notification arrives. Dispose drops that subscription, and repeated calls do nothing.
 */
using System;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel;
using System.Linq;
using System.ComponentModel;

namespace RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor.CellEditors
{
    internal abstract class CellEditorBase<TTargetView> : ViewModelBase, IDisposable where TTargetView : class, IViewModel, INotifyPropertyChanged, INotifyDataErrorInfo
    {
        public abstract string Value { get; }
        public abstract IViewModel ValueEditor { get; }

        protected CellEditorBase(TTargetView target, string propertyName)
        {
            Target = target;
            m_PropertyName = propertyName;

            m_ErrorSubscription = target.AddPropertyChangedHandler(CheckPropertyErrors, nameof(INotifyDataErrorInfo.HasErrors));
            CheckPropertyErrors(Target);
        }

        public TTargetView Target { get; }

        public bool HasError
        {
            get => m_HasError;
            set => ChangeProperty(ref m_HasError, value);
        }

        public virtual void Dispose()
        {
            if (m_ErrorSubscription != null)
            {
                m_ErrorSubscription.Dispose();
                m_ErrorSubscription = null;
            }
        }

        protected void CheckPropertyErrors(TTargetView target)
        {
            var errors = target.GetErrors(m_PropertyName);
            // HasError is true only when GetErrors returns a non-null sequence with at least one
            // element; a null result counts as no error.
            HasError = errors?.Cast<ValidationError>().Any() == true;
        }

        protected IDisposable m_ErrorSubscription;
        protected readonly string m_PropertyName;

        private bool m_HasError;
    }
}
