/*
 * Exposes the FBD editor's labels as static read-only properties. Each getter passes a fixed
 * English literal to `_`, which is imported statically from GT, and returns its result. The call
 * runs on every read and nothing is cached, so callers always get whatever `_` returns at that
 * moment.
 */
namespace RALROVO.SharkPLC.IDE.FbdEditor.Resources
{
    // The leading underscore doesn't mean anything.
    // It is necessary to ensure that we don't have symbols identical to methods
    // in the GT class.
    using static RALROVO.Core.Gettext.GT;

    /// <summary>
    /// The class holds no fields or state. Editing a literal changes the text handed to `_`, not
    /// just the text that is shown.
    /// </summary>
    public static class Strings
    {
        public static string Name { get { return _("Name"); } }
        public static string Type { get { return _("Type"); } }
        public static string FieldKind { get { return _("Field Kind"); } }
        public static string Value { get { return _("Value"); } }
        public static string Visible { get { return _("Visible"); } }
        public static string WriteOnChange { get { return _("Write on change"); } }
        /// <summary>
        /// The property name and the literal differ here: Negated passes "Not".
        /// </summary>
        public static string Negated { get { return _("Not"); } }
        /// <summary>
        /// This property passes "Publish", a literal that does not match its name.
        /// </summary>
        public static string IsPublicInputOutput { get { return _("Publish"); } }
        public static string DynamicInputs { get { return _("Dynamic Inputs"); } }
        public static string DynamicOutputs { get { return _("Dynamic Outputs"); } }
        public static string Add { get { return _("Add"); } }
        public static string Remove { get { return _("Remove"); } }
        /// <summary>
        /// The colon variants are separate literals from the plain ones, so "Name:" and "Name" are
        /// looked up independently.
        /// </summary>
        public static string NameColon { get { return _("Name:"); } }
        public static string FieldTypeColon { get { return _("Field Type:"); } }
        public static string FieldKindColon { get { return _("Field Kind:"); } }
        public static string InitialValueColon { get { return _("Initial Value:"); } }
        public static string FlagsColon { get { return _("Flags:"); } }
        public static string ReadOnly { get { return _("Read Only"); } }
        public static string Edge { get { return _("Edge"); } }
        public static string Retain { get { return _("Retain"); } }
        public static string DisplayName { get { return _("Display Name"); } }
        public static string Version { get { return _("Version"); } }
        public static string Namespace { get { return _("Namespace"); } }
        public static string Library { get { return _("Library"); } }
        public static string Module { get { return _("Module"); } }
        public static string Status { get { return _("Status"); } }
        public static string SearchToolTip { get { return _("Search in Name and Display Name"); } }
        public static string Overview { get { return _("Overview"); } }
        public static string Input { get { return _("Input"); } }
        public static string Output { get { return _("Output"); } }
        public static string Local { get { return _("Local"); } }
        public static string Global { get { return _("Global"); } }
        /// <summary>
        /// Global and Globals pass different literals, so each form is looked up on its own.
        /// </summary>
        public static string Globals { get { return _("Globals"); } }
        public static string Fields { get { return _("Fields"); } }
        public static string NewGlobal { get { return _("New global"); } }
        public static string NewField { get { return _("New field"); } }
        public static string ManualMode { get { return _("Manual Mode"); } }
        public static string CommunicationError { get { return _("Communication Error"); } }
        public static string MultipleValues { get { return _("Multiple Values"); } }
        public static string OpenImage { get { return _("Open Image"); } }
    }
}
