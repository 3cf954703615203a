using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers
{
    /// <summary>
    ///     Дамми-враппер (используется при составлении "полной модели".
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Dummy: {Name}")]
    public class DummyWrapper : BaseChildWrapper
    {
        // Name and type only (folders, error rows): the other columns empty, as ControllerTreeBuilder passes them.
        public DummyWrapper(string name, string typename)
            : this(name, typename, string.Empty, string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// All display columns are fixed at construction and never change afterwards.
        /// </summary>
        public DummyWrapper(string name, string typename, string namespacename, string fieldtype,
            string fulltypename,string moduleName = null, IEnumerable<IDialogItemWrapper> children = null)
        {
            Name = name;
            TypeName = typename;
            NamespaceString = namespacename;
            FieldType = fieldtype;
            FullTypename = fulltypename;
            // ModuleName stays null when omitted, unlike other wrappers that fall back to an empty
            // string.
            ModuleName = moduleName;
            // A null children argument means the node starts with no children.
            if (children != null) {
                foreach (IDialogItemWrapper child in children)
                    AddChild(child);
            }
        }
        /// <summary>
        ///     Название.
        /// </summary>
        public override string Name { get; }

        /// <summary>
        ///     Имя типа.
        /// </summary>
        public override string TypeName { get; }

        /// <summary>
        ///     Название родительского namespace.
        /// </summary>
        public override string NamespaceString { get; }

        /// <summary>
        ///     Полное имя типа.
        /// </summary>
        public override string FullTypename { get; }

        /// <summary>
        ///     Значение/расположение элемента
        /// </summary>
        public override string FieldType { get; }

        /// <summary>
        ///     Имя модуля.
        /// </summary>
        public override string ModuleName { get; }
    }
}
