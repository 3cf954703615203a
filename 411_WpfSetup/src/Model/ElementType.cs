/*
 * Kinds of input element, from a check box to a folder picker.
 */
namespace WpfSetup.Model
{
    public enum ElementType
    {
        CheckBox,
        TextBox,
        ComboBox,
        LicenseSelect,
        PasswordBox,
        FolderSelect
    }
}
