namespace Resources.Dialogs
{
    /// <summary>
    /// Interaction logic for DaylightEditor.xaml
    /// </summary>
    public partial class DaylightEditor
    {
        /// <summary>
        /// Loads the layout defined in the paired XAML file.
        /// </summary>
        public DaylightEditor()
        {
            InitializeComponent();
        }
    }
}
