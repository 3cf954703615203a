/*
 * Common base for dialog item wrappers. Subclasses supply the display strings, and the parent link
 * is set only by RegisterParent, which a parent's AddChild calls. VisibilityFilterCache is a
 * settable tri-state slot that stays null until something assigns it.
 */
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers
{
    public abstract class BaseWrapper : IDialogItemWrapper
    {
        private IDialogItemWrapper m_Parent;

        abstract public string Name { get; }
        abstract public string TypeName { get; }
        abstract public string NamespaceString { get; }
        abstract public string FullTypename { get; }
        abstract public string FieldType { get; }
        abstract public string ModuleName { get; }

        public void RegisterParent(IDialogItemWrapper parent)
        {
            m_Parent = parent;
        }

        public IDialogItemWrapper Parent => m_Parent;

        public bool? VisibilityFilterCache { get; set; }
    }
}
