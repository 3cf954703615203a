/*
 * Wraps a function block type for the selection dialog, optionally as the "base" entry that stands
 * for its super block. The type columns come from the base wrapper, whose TypeName falls back to
 * the block's own name.
 */
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers
{
    [System.Diagnostics.DebuggerDisplay("LibraryElementFb: {TypeName} ({NamespaceString})")]
    public class LibraryElementFbWrapper : LibraryElementWrapper
    {
        private readonly bool m_IsSuperBlock;
        /// <summary>
        /// Casts to LibraryElement to obtain a reference, then stores only that reference.
        /// </summary>
        public LibraryElementFbWrapper(FunctionBlockType fb, bool isSuperBlock=false) : this(((LibraryElement)fb).GetRef(), isSuperBlock)
        {
        }

        protected LibraryElementFbWrapper(LibraryElementReference refer, bool isSuperBlock=false) : base(refer)
        {
            m_IsSuperBlock = isSuperBlock;
        }

        public bool IsSuperBlock => m_IsSuperBlock;


        public override string Name {
            get {
                // A super-block entry always shows the fixed name "base" instead of the block's
                // own name.
                if (m_IsSuperBlock)
                    return "base";
                return base.Name;
            }
        }
    }
}
