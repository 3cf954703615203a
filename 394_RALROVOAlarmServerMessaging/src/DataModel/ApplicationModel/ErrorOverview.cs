/*
 * Keeps a list of error reports for the nodes that the current configuration document marks as
 * erroneous, and rebuilds that list on the UI dispatcher. When the document's error-node
 * collection raises a change, the handler empties the report list, records the time and sets a
 * changed flag. A timer runs every two seconds and checks that more than 0.1 s has passed since
 * that time. If the flag is set, it invokes the rebuild, which asks each error node's default view
 * for its error set and adds one report per message. The flag and timestamp are shared between the
 * collection-change handler and the timer thread.
 */
using System;
using System.Collections.Generic;
using RALROVO.DataModel;
using RALROVO.DataModel.WrapperViews;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Threading;
using System.Windows.Threading;

namespace RALROVO.AlarmServer.Messaging.DataModel.ApplicationModel
{
    /// <summary>
    /// Holder that pairs one error message with the node that produced it and with that node's
    /// document; ErrorOverview fills in all three.
    /// </summary>
    public class ErrorReport 
    {
        private string m_ErrorMessage;
        private NodeDataModel m_ErrorSource;
        private ConfigurationDocument m_Document;

        public string ErrorMessage
        {
            get { return m_ErrorMessage; }
            set { m_ErrorMessage = value; }
        }

        public NodeDataModel ErrorSource
        {
            get { return m_ErrorSource; }
            set { m_ErrorSource = value; }
        }

        public ConfigurationDocument Document
        {
            get { return m_Document; }
            set { m_Document = value; }
        }

    }

    public class ErrorOverview :
        RALROVO.DataModel.ViewModelBase
    {
        public IEnumerable<ConfigurationDocument> Docs
        {
            get
            {
                // Yields exactly one element, the current document, for bindings that expect a
                // sequence.
                yield return ConfigurationDocument.Current;
            }
        }

        public IEnumerable<NodeDataModel> ErrorNodes
        {
            get
            {
                // Read from ConfigurationDocument.Current on each access, so the constructor's
                // subscription is tied to the collection that was current at construction.
                return ConfigurationDocument.Current.ErrorNodes;
            }
        }

        /// <summary>
        /// Filled only by the rebuild and emptied only by the change handler; exposed as
        /// IEnumerable, but bound views still see its Add and Clear notifications.
        /// </summary>
        private ObservableCollection<Object> m_ErrorREports = new ObservableCollection<object>();
        public IEnumerable<Object> ErrorReports
        {
            get {
                return m_ErrorREports;
            }
        }

        private DateTime m_LastErrorUpdate = DateTime.UtcNow;
        private bool m_Changed = false;
        public ErrorOverview()
        {
            // Due time 0 and period 2000 ms, so the first tick runs at once and the rest follow
            // every two seconds on a thread-pool thread.
            m_Timer = new Timer(TryUpdate_Timer, null, 0, 2000);

            // Subscribes only if the error-node sequence raises change notifications; otherwise
            // m_Changed never becomes true and reports are never built.
            if (ErrorNodes is INotifyCollectionChanged)
            {
                ((INotifyCollectionChanged)ErrorNodes).CollectionChanged += ErrorOverview_CollectionChanged;
            }

        }

        void ErrorOverview_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Clearing here rather than in the rebuild leaves the list empty from a change until
            // the next qualifying tick rebuilds it.
            m_ErrorREports.Clear();
            m_LastErrorUpdate = DateTime.UtcNow;
            m_Changed = true;
        }

        private Timer m_Timer;
        private void TryUpdate_Timer(object state)
        {
            // Example: a change at time t is rebuilt at the first tick later than t + 0.1 s, so up
            // to about two seconds later.
            if (DateTime.UtcNow - m_LastErrorUpdate > TimeSpan.FromSeconds(0.1))
            {
                // Invoke blocks the timer thread until the rebuild has run on the dispatcher
                // thread; ContextIdle makes the rebuild wait behind pending input and rendering.
                if (m_Changed)
                    this.Dispatcher.Invoke(new Action(TryUpdate_view), DispatcherPriority.ContextIdle, new object[0]);
            }

        }

        private void TryUpdate_view()
        {
            // The flag is cleared before iterating, so a change that arrives during the rebuild
            // sets it again and causes another rebuild on a later tick.
            m_Changed = false;
            foreach (NodeDataModel nd in ErrorNodes)
            {
                // A node with no "defaultview" view, or whose view is not a ViewBase, contributes
                // no reports.
                ViewBase view = ViewsManager.CurrentManager.GetNamedViewFor("defaultview", nd) as ViewBase;
                if (view != null)
                {
                    foreach (string error in view.ErrorSet)
                    {
                        // Adds one report per string in the view's error set; the cast requires
                        // each error node's Context to be a ConfigurationDocument.
                        m_ErrorREports.Add(new ErrorReport() { Document = (ConfigurationDocument)((DataModelBase)nd).Context, ErrorMessage = error, ErrorSource = nd });
                    }
                }
            }
        }
    }


}
