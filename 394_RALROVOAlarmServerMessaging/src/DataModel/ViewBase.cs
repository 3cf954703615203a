/*
 * Base view that wraps a NodeDataModel for display, exposing its successors as Items along with a
 * bindable error state and a disabled flag. Errors live in an observable ErrorSet; any change to
 * it, and any property change of the wrapped item, recomputes HasError, Errors and
 * ErrorVisibility. Disabled is inherited from the nearest BindingModel above the node and is
 * pushed down to successor views when a wrapped binding's Disabled property changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using RALROVO.DataModel;
using RALROVO.DataModel.WrapperViews;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.AlarmServer.Messaging.DataModel.Resources;


namespace RALROVO.AlarmServer.Messaging.DataModel
{
    public abstract class ViewBase : WrapperViewBase, ICollectionView
    {
        public ConfigurationDocument Document
        {
            get
            {
                // Null when the wrapped item is not an IDataModel or its context is not a
                // ConfigurationDocument.
                IDataModelContext context = WrappedItem is IDataModel ?
                    ((IDataModel)WrappedItem).Context : null;
                return context is ConfigurationDocument ? (ConfigurationDocument)context : null;
            }
        }

        public ViewBase(NodeDataModel model)
            : base(model)
        {
            Items = model.Successors;
            m_ErrorSet.CollectionChanged += m_Errors_CollectionChanged;

            // Throws NullReferenceException on a thread without a SynchronizationContext; the
            // first error-state update is posted, so it runs after the constructor returns.
            System.Threading.SynchronizationContext.Current.Post((state) =>
            {
                OnWrappedItemPropertyChanged("");
            }, null);
        }

        void m_Errors_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // The empty property name refreshes only the error fields, not the Disabled branch.
            OnWrappedItemPropertyChanged("");
        }


        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            if (ErrorSet.Count != 0)
            {
                HasError = true;
                Errors = ControlResources.ErrorPresenceMsg;
            }
            else
            {
                HasError = false;
                Errors = null;
            }

            // The wrapped item is cast to BindingModel here, so a view over any other type throws
            // InvalidCastException if it receives this name.
            if (propertyName == "Disabled")
            {
                //update disabled
                Disabled = ((BindingModel)WrappedItem).Disabled;
                SetDisableFlagInSuccessors((BindingModel)WrappedItem);
            }
        }

        /// <summary>
        /// Walks the whole subtree depth first, giving each successor's default view this view's
        /// Disabled value, which also replaces their cached flag.
        /// </summary>
        private void SetDisableFlagInSuccessors(NodeDataModel parent)
        {
            foreach (NodeDataModel m in parent.Successors)
            {
                ViewsManager.GetView<ViewBase>("defaultview", m).Disabled = Disabled;
                SetDisableFlagInSuccessors(m);
            }
        }

        public IList<string> ErrorSet
        {
            get { return m_ErrorSet; }
        }

        ObservableCollection<string> m_ErrorSet = new ObservableCollection<string>();

        bool m_HasError = false;
        /// <summary>
        /// ErrorVisibility follows HasError: Visible when true, Collapsed when false.
        /// </summary>
        public bool HasError
        {
            get { return m_HasError; }
            set
            {
                m_HasError = value;
                ErrorVisibility =
                    (m_HasError ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed);
                RaisePropertyChanged("HasError");
            }
        }

        string m_Errors;
        public string Errors
        {
            get { return m_Errors; }
            set { m_Errors = value; RaisePropertyChanged("Errors"); }
        }
        System.Windows.Visibility m_ErrorVisibility;
        public System.Windows.Visibility ErrorVisibility
        {
            get { return m_ErrorVisibility; }
            set { m_ErrorVisibility = value; RaisePropertyChanged("ErrorVisibility"); }
        }

        string m_Type;
        public string Type
        {
            get { return m_Type; }
            set { m_Type = value; RaisePropertyChanged("Type"); }
        }

        string m_Name;
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; RaisePropertyChanged("Name"); }
        }

        public IEnumerable Items
        {
            get;
            protected set;
        }

        /// <summary>
        /// Cached result of the Disabled lookup; null until first read or set.
        /// </summary>
        bool? m_Disabled = null;
        public bool Disabled
        {
            get
            {
                if (m_Disabled.HasValue)
                {
                    return m_Disabled.GetValueOrDefault();
                }

                // A wrapped binding is read live each time and never cached.
                if (WrappedItem is BindingModel)
                {
                    return ((BindingModel)WrappedItem).Disabled;
                }

                // Example: a reaction under a sequential reaction under a disabled binding follows
                // first predecessors twice, reaches the binding and caches true; with no binding
                // above, false is cached.
                NodeDataModel parent = ((WrappedItem as NodeDataModel).Predecessors.FirstOrDefault());

                while (!(parent is RALROVO.AlarmServer.Messaging.DataModel.BindingModel) && parent != null)
                {
                    parent = parent.Predecessors.FirstOrDefault();
                }

                var binding = parent as RALROVO.AlarmServer.Messaging.DataModel.BindingModel;

                if (binding != null)
                {
                    m_Disabled = binding.Disabled;
                }
                else
                {
                    m_Disabled = false;
                }

                return m_Disabled.Value;
            }

            set
            {
                m_Disabled = value; RaisePropertyChanged("Disabled");
            }
        }

    }


}
