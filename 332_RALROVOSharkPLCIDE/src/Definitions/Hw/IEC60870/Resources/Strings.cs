using System.Diagnostics.CodeAnalysis;
using RALROVO.Core.Gettext;
using System.CodeDom.Compiler;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw.IEC60870.Resources
{
    /// <summary>
    /// Defines XAML usable strings.
    /// </summary>
    public static class Strings
    {
        /// <summary>
        /// Gets the translated string <see cref="Resources.Strings.Address"/>.
        /// </summary>
        public static string Address
        {
            // Each getter calls GT._ on every read instead of caching the result, so XAML bindings
            // always get the text for the current language. The literal is the lookup key.
            get { return GT._("Address"); }
        }

        /// <summary>
        /// Gets the translated string <see cref="Resources.Strings.IecType"/>.
        /// </summary>
        public static string IecType
        {
            // The label reads "IEC Type", which is a different key from the plain "Type" used for
            // VariableType and in the metadata labels.
            get { return GT._("IEC Type"); }
        }

        /// <summary>
        /// Gets the translated string <see cref="Resources.Strings.Reason"/>.
        /// </summary>
        public static string Reason
        {
            // The label text is "Reason".
            get { return GT._("Reason"); }
        }

        /// <summary>
        /// Gets the translated string <see cref="Resources.Strings.DefaultModule"/>.
        /// </summary>
        public static string DefaultModule
        {
            // The label text is "Default module".
            get { return GT._("Default module"); }
        }

        /// <summary>
        /// Gets the translated string <see cref="Resources.Strings.InputPath"/>.
        /// </summary>
        public static string InputPath
        {
            // Labels the input path field that the SelectPath command fills in.
            get { return GT._("Input path"); }
        }

        /// <summary>
        /// Gets the translated string <see cref="Resources.Strings.ImportMode"/>.
        /// </summary>
        public static string ImportMode
        {
            // Labels the choice between the ImportByVariable and ImportByAddress modes.
            get { return GT._("Import mode"); }
        }

        /// <summary>
        /// Gets the translated string <see cref="Resources.Strings.ClearFilterValues"/>.
        /// </summary>
        public static string ClearFilterValues
        {
            // The key keeps its capital letters, "Clear Filter Values", and must match the
            // translation catalog exactly.
            get { return GT._("Clear Filter Values"); }
        }

        /// <summary>
        /// Gets the translated string <see cref="Resources.Strings.Name"/>.
        /// </summary>
        public static string Name
        {
            // The label text is "Name".
            get { return GT._("Name"); }
        }

        /// <summary>
        /// Gets the translated string <see cref="Resources.Strings.Module"/>.
        /// </summary>
        public static string Module
        {
            // The label text is "Module".
            get { return GT._("Module"); }
        }

        /// <summary>
        /// Gets the translated string <see cref="Resources.Strings.Variable"/>.
        /// </summary>
        public static string Variable
        {
            // Uses the same key, "Variable", as the label of the mapped variable property in the
            // metadata.
            get { return GT._("Variable"); }
        }

        /// <summary>
        /// Gets the translated string <see cref="Resources.Strings.VariableType"/>.
        /// </summary>
        public static string VariableType
        {
            // The property name differs from its text. VariableType returns the shared "Type" key,
            // not "Variable type".
            get { return GT._("Type"); }
        }

        /// <summary>
        /// Gets the translated string <see cref="Resources.Strings.Property"/>.
        /// </summary>
        public static string Property
        {
            // The label text is "Property".
            get { return GT._("Property"); }
        }

        /// <summary>
        /// Gets the translated string <see cref="Resources.Strings.Line"/>.
        /// </summary>
        public static string Line
        {
            // The label text is "Line".
            get { return GT._("Line"); }
        }

        /// <summary>
        /// Gets the translated string <see cref="Resources.Strings.Import"/>.
        /// </summary>
        public static string Import
        {
            // The label text is "Import".
            get { return GT._("Import"); }
        }

        /// <summary>
        /// Gets the translated string <see cref="Resources.Strings.ImportByVariable"/>.
        /// </summary>
        public static string ImportByVariable
        {
            // The capitalised key "Import by Variable" is different from any lower-case variant in
            // the catalog.
            get { return GT._("Import by Variable"); }
        }

        /// <summary>
        /// Gets the translated string <see cref="Resources.Strings.ImportByAddress"/>.
        /// </summary>
        public static string ImportByAddress
        {
            // The capitalised key "Import by Address" pairs with ImportByVariable.
            get { return GT._("Import by Address"); }
        }

        /// <summary>
        /// Gets the translated string <see cref="Resources.Strings.Retain"/>.
        /// </summary>
        public static string Retain
        {
            // The label text is "Retain".
            get { return GT._("Retain"); }
        }
    }
}
