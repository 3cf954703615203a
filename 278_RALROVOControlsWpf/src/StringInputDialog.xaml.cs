/*
 * Code-behind of a WPF input dialog that the caller fills with Label, Value and ValidationRules
 * and then opens with ShowDialog, since setting DialogResult requires it. Validate runs when the
 * text changes, when the rule list changes and once on Loaded. Each run updates the error text and
 * turns the OK button on or off, and OK closes the dialog by setting DialogResult to true.
 */
namespace RALROVO.Controls.Wpf
{
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using RALROVO.Controls.Wpf.Resources;

    /// <summary>
    /// Asks for one string: OK is enabled while every validation rule accepts the text, and the
    /// first rule's complaint is shown under the box.
    /// </summary>
    public partial class StringInputDialog : IconlessWindow
    {
        /// <summary>
        /// Read-only and exposed only through a getter, so callers add or remove rules in place.
        /// The CollectionChanged handler hooked in the constructor depends on this one instance
        /// never being replaced.
        /// </summary>
        private readonly ObservableCollection<ValidationRule> m_ValidationRules = new ObservableCollection<ValidationRule>();

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        /// <summary>
        /// The default label text comes from the localized string resources.
        /// </summary>
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register("Label", typeof(string), typeof(StringInputDialog),
                new UIPropertyMetadata(Strings.StringInputDialog_Label));

        public string Value
        {
            get { return tbValue.Text; }
            set { tbValue.Text = value; }
        }

        public ObservableCollection<ValidationRule> ValidationRules
        {
            get { return m_ValidationRules; }
        }

        public Brush WarningBorderColor
        {
            get { return (Brush)GetValue(WarningBorderColorProperty); }
            set { SetValue(WarningBorderColorProperty, value); }
        }

        public static readonly DependencyProperty WarningBorderColorProperty =
            DependencyProperty.Register("WarningBorderColor", typeof(Brush), typeof(StringInputDialog),
                new UIPropertyMetadata(Brushes.Red));

        public StringInputDialog()
        {
            Title = Strings.StringInputDialog_Title;
            InitializeComponent();
            // Adding or removing a rule after construction revalidates at once, so the OK button
            // and the error text always follow the current rule list.
            m_ValidationRules.CollectionChanged += (s, e) => Validate();
            // Validating at load disables OK when the initial Value already fails. Selecting all
            // the text means the first keystroke replaces it.
            Loaded += (s, e) => { Validate(); tbValue.Focus(); tbValue.SelectAll(); };
        }

        private void Validate()
        {
            // Select is lazy and FirstOrDefault stops at the first failure, so rules after the
            // failing one are never evaluated and only its ErrorContent is shown. With no rules
            // nothing fails and OK stays enabled.
            var failed = m_ValidationRules
                .Select(r => r.Validate(tbValue.Text, CultureInfo.CurrentCulture))
                .FirstOrDefault(r => !r.IsValid);
            // Convert.ToString turns a null ErrorContent into an empty string, so a failing rule
            // without content still disables OK but shows no message.
            tbError.Text = failed == null ? string.Empty : System.Convert.ToString(failed.ErrorContent);
            btnOK.IsEnabled = failed == null;
        }

        private void tbValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            Validate();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
