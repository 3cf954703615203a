/*
 * A ComboBox whose Left and Page Up keys run the Previous command and whose Right and Page Down
 * keys run the Next command, both supplied from outside as DelegateCommand instances.
 */
namespace RALROVO.Controls.Wpf
{
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Controls;

    using RALROVO.Controls.Wpf.Commands;

    public class PreviousNextComboBox : ComboBox
    {
        #region Dependency Properties

        public static readonly DependencyProperty PreviousProperty = DependencyProperty.Register("Previous",
            typeof(DelegateCommand<object>), typeof(PreviousNextComboBox),
            new PropertyMetadata(null));

        public DelegateCommand<object> Previous
        {
            get { return (DelegateCommand<object>)GetValue(PreviousProperty); }
            set { SetValue(PreviousProperty, value); }
        }

        public static readonly DependencyProperty NextProperty = DependencyProperty.Register("Next",
            typeof(DelegateCommand<object>), typeof(PreviousNextComboBox),
            new PropertyMetadata(null));

        public DelegateCommand<object> Next
        {
            get { return (DelegateCommand<object>)GetValue(NextProperty); }
            set { SetValue(NextProperty, value); }
        }

        #endregion

        #region Construction

        static PreviousNextComboBox()
        {
            // Makes the control look up a theme style keyed by this type rather than the plain
            // ComboBox style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PreviousNextComboBox),
                new FrameworkPropertyMetadata(typeof(PreviousNextComboBox)));
        }
        
        #endregion

        #region Protected Implementation

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Key.Prior and Key.Next are the Page Up and Page Down keys.
            if (e.Key == Key.Left || e.Key == Key.Prior)
            {
                if (Previous != null && Previous.CanExecute(null))
                {
                    Previous.Execute(this);
                }

                // The key is marked handled even when no command is set or the command cannot run,
                // so these keys never fall through to the ComboBox's normal key handling.
                e.Handled = true;
            }

            if (e.Key == Key.Right || e.Key == Key.Next)
            {
                if (Next != null && Next.CanExecute(null))
                {
                    Next.Execute(this);
                }

                e.Handled = true;
            }

            base.OnPreviewKeyDown(e);
        }

        #endregion
    }
}
