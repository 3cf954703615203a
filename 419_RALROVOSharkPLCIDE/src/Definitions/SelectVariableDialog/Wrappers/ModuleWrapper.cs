namespace RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers
{
    using RALROVO.Core.Gettext;

    /// <summary>
    ///     Представление модуля в списке
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Module: {Name}")]
    public class ModuleWrapper : BaseChildWrapper
    {
        /// <summary>
        ///     Имя модуля.
        /// </summary>
        public override string Name => m_ModuleName;
        private readonly string m_ModuleName;

        /// <summary>
        ///     Имя типа.
        /// </summary>
        public override string TypeName => GT._("Module");

        /// <summary>
        ///     Название родительского namespace.
        /// </summary>
        public override string NamespaceString => string.Empty;

        public override string FullTypename => string.Empty;

        /// <summary>
        ///     Значение/расположение элемента
        /// </summary>
        public override string FieldType => string.Empty;

        /// <summary>
        /// The string is used as given and may be null.
        /// </summary>
        public ModuleWrapper(string moduleName)
        {
            m_ModuleName = moduleName;
        }

        /// <summary>
        ///     Имя модуля.
        /// </summary>
        public override string ModuleName => string.Empty;
    }
}
