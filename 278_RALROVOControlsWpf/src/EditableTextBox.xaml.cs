/*
 * Provides text that can be edited in place, with Text and IsEditing both binding two-way by
 * default. Double-click or F2 starts editing with committing enabled, Return ends editing with
 * commit, and Escape ends it with discard. When the inner text box loses focus, the commitChanges
 * flag decides whether its bound value is pushed to the source or overwritten with the current
 * Text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RALROVO.Controls.Wpf
{
    /// <summary>
    /// Interaction logic for EditableTextBox.xaml
    /// </summary>
    public partial class EditableTextBox : UserControl
    {
        static EditableTextBox()
        {
            FrameworkPropertyMetadata metadata = new FrameworkPropertyMetadata();
            metadata.BindsTwoWayByDefault = true;
            TextProperty = DependencyProperty.Register
                   ("Text", typeof(String), typeof(EditableTextBox), metadata);

            metadata = new FrameworkPropertyMetadata();
            metadata.BindsTwoWayByDefault = true;
            IsEditingProperty = DependencyProperty.Register
                ("IsEditing", typeof(bool), typeof(EditableTextBox), metadata);
        }

        public static readonly DependencyProperty TextProperty;

        public static readonly DependencyProperty IsEditingProperty;

        public EditableTextBox()
        {
            InitializeComponent();
        }

        public String Text
        {
            get { return (String)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool IsEditing
        {
            get { return (bool)GetValue(IsEditingProperty); }
            set { SetValue(IsEditingProperty, value); }
        }

        #region Event Handlers

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        /// <summary>
        /// Marking the event handled stops the double-click from going on to ancestors once editing
        /// has started.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            IsEditing = true;
            this.commitChanges = true;
            SetFocus();
            e.Handled = true;
        }

        /// <summary>
        /// Focus has to move after IsEditing changes, because the target depends on the new state.
        /// </summary>
        private void SetFocus()
        {
            if (IsEditing)
                this.textBox.Focus();
            else
                this.textBlock.Focus();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            switch (e.Key)
            {
                case Key.Escape:
                    // The flag is cleared before IsEditing changes, so a LostFocus raised by that
                    // change already sees the choice to discard.
                    this.commitChanges = false;
                    IsEditing = false;
                    e.Handled = true;
                    break;
                case Key.F2:
                    IsEditing = true;
                    this.commitChanges = true;
                    SetFocus();
                    e.Handled = true;
                    break;
                case Key.Return:
                    this.commitChanges = true;
                    IsEditing = false;
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// On commit, the inner text box's binding writes its value to the source. On discard, Text
        /// is copied back into the inner text box, which throws away the typed edits. Either way,
        /// editing ends.
        /// </summary>
        private void textBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.commitChanges)
                this.textBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            else
                this.textBox.Text = Text;

            IsEditing = false;
        }

        /// <summary>
        /// The flag starts true and stays false after Escape until a double-click, F2 or Return
        /// sets it again.
        /// </summary>
        private bool commitChanges = true;

        #endregion Event Handlers
    }
}
