/*
 * Modal dialog that shows the progress of a single IWorkItem through the WorkItemControl element
 * and closes through DialogResult. The constructor binds the window to itself, stores the item in
 * a read-only property and listens for status changes reported by that control. A change to
 * Completed closes the dialog automatically when CloseWhenFinished is set, with a true result only
 * if the item has no Error. Otherwise the Cancel button closes with false and cancels the item,
 * and the Continue button closes with true.
 */
using System;
using System.Windows;
using RALROVO.ApplicationModel;
using System.Windows.Controls;

namespace RALROVO.Controls.Wpf
{
    /// <summary>
    /// Interaction logic for ProgressDialogV2.xaml
    /// </summary>
    public partial class ProgressDialogV2 : IconlessWindow
    {
        /// <summary>
        /// The callback copies the template onto the inner WorkItemControl each time it changes;
        /// while it stays unset, the control keeps its own template.
        /// </summary>
        public static readonly DependencyProperty WorkerItemTemplateProperty =
            DependencyProperty.Register("WorkerItemTemplate", typeof(DataTemplate), typeof(ProgressDialogV2),
            new PropertyMetadata(
                (DependencyObject sender, DependencyPropertyChangedEventArgs e) =>
                {
                    var instance = sender as ProgressDialogV2;
                    if (instance != null)
                        instance.WorkItemControl.WorkItemTemplate = instance.WorkerItemTemplate;
                }));

        /// <summary>
        /// The key stays private, so only this class can assign WorkItem; others read it through
        /// WorkItemProperty.
        /// </summary>
        private readonly static DependencyPropertyKey WorkItemPropertyKey = DependencyProperty.RegisterReadOnly("WorkItem", typeof(IWorkItem), typeof(ProgressDialogV2), new UIPropertyMetadata(null));
        public readonly static DependencyProperty WorkItemProperty = WorkItemPropertyKey.DependencyProperty;

        public readonly static DependencyProperty CloseWhenFinishedProperty = DependencyProperty.Register("CloseWhenFinished", typeof(bool), typeof(ProgressDialogV2), new UIPropertyMetadata(false));

        /// <summary>
        /// This is the visual presentation of a IWorkItem added to the ProgressDialog.
        /// </summary>
        public DataTemplate WorkerItemTemplate
        {
            get { return (DataTemplate)GetValue(WorkerItemTemplateProperty); }
            set { SetValue(WorkerItemTemplateProperty, value); }
        }

        /// <summary>
        /// The current IWorkItem.
        /// </summary>
        public IWorkItem WorkItem
        {
            get { return (IWorkItem)GetValue(WorkItemProperty); }
            private set { SetValue(WorkItemPropertyKey, value); }
        }

        /// <summary>
        /// Determines whether the dialog should close when the work is finished or not.
        /// </summary>
        public bool CloseWhenFinished
        {
            get { return (bool)GetValue(CloseWhenFinishedProperty); }
            set { SetValue(CloseWhenFinishedProperty, value); }
        }

        public ProgressDialogV2(IWorkItem workItem)
        {
            // Must run first: WorkItemControl is created by the XAML and is null before this call.
            this.InitializeComponent();
            DataContext = this;

            WorkItem = workItem;
            WorkItemControl.WorkItemStatusChanged += new EventHandler(WorkItemControl_WorkItemStatusChanged);
        }

        void WorkItemControl_WorkItemStatusChanged(object sender, EventArgs e)
        {
            switch (WorkItem.WorkStatus)
            {
                case WorkItemStatus.Completed:
                    // Only Completed triggers the automatic close. Setting DialogResult closes a
                    // window shown with ShowDialog, and the IsVisible check skips this once the
                    // window is no longer shown.
                    if (CloseWhenFinished && IsVisible)
                        DialogResult = WorkItem.Error == null;
                    break;
            }
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            // The window closes before cancellation is requested; if the item then reports
            // Completed, IsVisible is false, so DialogResult is not set again.
            DialogResult = false;
            WorkItem.Cancel();
        }

        private void btContinue_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
