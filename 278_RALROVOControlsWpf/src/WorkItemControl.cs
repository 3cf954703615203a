/*
 * Templated control that starts an IWorkItem and tracks its status. Assigning WorkItem detaches
 * from the previous item, subscribes to the new one's PropertyChanged and calls Start. Each
 * WorkStatus change is queued onto the control's dispatcher, where it updates the read-only
 * WorkItemStatus and then raises WorkItemStatusChanged.
 */
using System.Windows;
using System.Windows.Controls;
using RALROVO.ApplicationModel;
using System;
using System.ComponentModel;

namespace RALROVO.Controls.Wpf
{
    public class WorkItemControl : Control
    {
        public static readonly DependencyProperty WorkItemProperty =
             DependencyProperty.Register("WorkItem", typeof(IWorkItem), typeof(WorkItemControl),
             new PropertyMetadata(
                (DependencyObject sender, DependencyPropertyChangedEventArgs e) =>
                {
                    // The callback is registered only for this type, so the cast always yields a
                    // WorkItemControl.
                    var instance = sender as WorkItemControl;

                    // Detaching the old item stops a replaced item from updating this control;
                    // assigning null only detaches.
                    if (e.OldValue != null)
                        (e.OldValue as IWorkItem).PropertyChanged -= instance.WorkItem_PropertyChanged;
                    // The item is started as soon as it is assigned.
                    if (e.NewValue != null)
                    {
                        (e.NewValue as IWorkItem).PropertyChanged += instance.WorkItem_PropertyChanged;
                        (e.NewValue as IWorkItem).Start();
                    }
                }));
        public static readonly DependencyProperty WorkItemTemplateProperty = DependencyProperty.Register("WorkItemTemplate", typeof(DataTemplate), typeof(WorkItemControl));

        public static readonly DependencyPropertyKey WorkItemStatusPropertyKey = DependencyProperty.RegisterReadOnly("WorkItemStatus", typeof(WorkItemStatus), typeof(WorkItemControl), new PropertyMetadata());

        /// <summary>
        /// The current IWorkItem.
        /// </summary>
        public IWorkItem WorkItem
        {
            get { return (IWorkItem)GetValue(WorkItemProperty); }
            set { SetValue(WorkItemProperty, value); }
        }

        /// <summary>
        /// The visual template of the IWorkItem.
        /// </summary>
        public DataTemplate WorkItemTemplate
        {
            get { return (DataTemplate)GetValue(WorkItemTemplateProperty); }
            set { SetValue(WorkItemTemplateProperty, value); }
        }

        /// <summary>
        /// Holds the enum's default until the item first reports a WorkStatus change, because
        /// assigning an item does not copy its current status.
        /// </summary>
        public WorkItemStatus WorkItemStatus
        {
            get { return (WorkItemStatus)GetValue(WorkItemStatusPropertyKey.DependencyProperty); }
            private set { SetValue(WorkItemStatusPropertyKey, value); }
        }

        public event EventHandler WorkItemStatusChanged;

        static WorkItemControl()
        {
            // Makes the control use a style keyed by the WorkItemControl type rather than the one
            // for Control.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WorkItemControl),
                 new FrameworkPropertyMetadata(typeof(WorkItemControl)));
        }

        void WorkItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the exact name "WorkStatus" is handled; changes to other properties are
            // ignored.
            if (e.PropertyName == "WorkStatus")
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                {
                    // Runs later on the dispatcher thread, so it reads the item's status at that
                    // moment, which can differ from the status that raised the event.
                    WorkItemStatus = ((IWorkItem)sender).WorkStatus;
                    // The null check avoids invoking the event when nothing has subscribed.
                    if (WorkItemStatusChanged != null)
                        WorkItemStatusChanged(this, EventArgs.Empty);
                }));
        }
    }
}
