/*
 * A modal password prompt that checks the password box against a caller-supplied list of
 * validation rules on every change and again when OK is pressed. Each check clears and rebuilds
 * ValidationErrors, sets ValidationHasError and shows the first error as the box's tooltip. The
 * window is its own DataContext, so the XAML binds directly to Label, the brushes and the
 * validation state. Value is written only when OK finds no errors, just before DialogResult closes
 * the dialog.
 */
namespace RALROVO.Controls.Wpf
{
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Data;
    using System.Threading;

    using PasswordInputDialog_Resources = RALROVO.Controls.Wpf.Resources.PasswordInputDialog;

    /// <summary>
    /// Interaction logic for PasswordInputDialog.xaml
    /// </summary>
    public partial class PasswordInputDialog : IconlessWindow
    {
        /// <summary>
        /// Callers add rules here before showing the dialog. The collection instance never changes,
        /// so it has no setter and is read afresh on each validation pass.
        /// </summary>
        private ObservableCollection<ValidationRule> m_ValidationRules = new ObservableCollection<ValidationRule>();
        private ObservableCollection<ValidationError> m_ValidationErrors = new ObservableCollection<ValidationError>();

        #region Dependency Properties

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register("Label", typeof(string), typeof(PasswordInputDialog),
                new UIPropertyMetadata(PasswordInputDialog_Resources.Label));

        #endregion

        #region Dependency Properties

        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Stays at its previous value until OK passes validation, so cancelling or closing the
        /// window does not update it.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(string), typeof(PasswordInputDialog),
                new UIPropertyMetadata(string.Empty));

        #endregion

        #region Dependency Properties

        public ObservableCollection<ValidationRule> ValidationRules
        {
            get { return m_ValidationRules; }
        }

        #endregion

        #region Dependency Properties

        public ObservableCollection<ValidationError> ValidationErrors
        {
            get { return m_ValidationErrors; }
        }

        #endregion

        #region Dependency Properties

        /// <summary>
        /// Callers can only read it, and it starts as true, so it reports an error until the first
        /// validation pass runs, even when no rules exist.
        /// </summary>
        public bool ValidationHasError
        {
            get { return (bool)GetValue(ValidationHasErrorPropertyKey.DependencyProperty); }
            private set { SetValue(ValidationHasErrorPropertyKey, value); }
        }

        private static readonly DependencyPropertyKey ValidationHasErrorPropertyKey =
            DependencyProperty.RegisterReadOnly("ValidationHasError", typeof(bool), typeof(PasswordInputDialog),
            new PropertyMetadata(true));

        #endregion

        #region Dependency Properties

        public Brush BottomBarBackground
        {
            get { return (Brush)GetValue(BottomBarBackgroundProperty); }
            set { SetValue(BottomBarBackgroundProperty, value); }
        }

        public static readonly DependencyProperty BottomBarBackgroundProperty =
            DependencyProperty.Register("BottomBarBackground", typeof(Brush), typeof(PasswordInputDialog),
                new UIPropertyMetadata(Brushes.WhiteSmoke));

        #endregion

        #region Dependency Properties

        public Brush WarningBorderColor
        {
            get { return (Brush)GetValue(WarningBorderColorProperty); }
            set { SetValue(WarningBorderColorProperty, value); }
        }

        public static readonly DependencyProperty WarningBorderColorProperty =
            DependencyProperty.Register("WarningBorderColor", typeof(Brush), typeof(PasswordInputDialog),
                new UIPropertyMetadata(Brushes.Red));

        #endregion

        #region Public Interface

        public PasswordInputDialog()
        {
            // Title is assigned before InitializeComponent, so a Title set in the XAML would
            // override this resource text.
            Title = PasswordInputDialog_Resources.Title;

            InitializeComponent();

            // Makes the dialog's own properties the binding source for its XAML.
            this.DataContext = this;
        }

        #endregion

        #region Private Implementation

        private void pbValue_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ValidatePassword();
        }

        /// <summary>
        /// Starts from a clean state on each call, then runs every rule in order and collects all
        /// failures, not just the first. With rules A and B where only B fails, ValidationErrors
        /// holds one entry and the tooltip shows B's error content.
        /// </summary>
        private void ValidatePassword()
        {
            pbValue.ToolTip = null;

            this.ValidationHasError = false;
            this.ValidationErrors.Clear();

            foreach (var rule in this.ValidationRules)
            {
                // Rules receive the raw password text and the current thread's culture.
                var result = rule.Validate(pbValue.Password, Thread.CurrentThread.CurrentCulture);
                if (!result.IsValid)
                {
                    this.ValidationErrors.Add(new ValidationError(rule, new Binding(), result.ErrorContent, null));
                }
            }

            // Only the first error's content goes into the tooltip; the full list stays in
            // ValidationErrors.
            if (this.ValidationErrors.Count > 0)
            {
                this.ValidationHasError = true;
                pbValue.ToolTip = this.ValidationErrors[0].ErrorContent;
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Validating again here covers a password that was never edited, because
            // PasswordChanged then never ran and ValidationHasError would still hold its initial
            // value.
            ValidatePassword();

            if (this.ValidationErrors.Count > 0)
                return;

            this.Value = pbValue.Password;

            // Setting DialogResult closes a window shown with ShowDialog; the password is then
            // read from Value.
            this.DialogResult = true;
        }

        #endregion
    }
}
