using System.Diagnostics;
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.SharkPLC.Compiler.STLib
{
    /// <summary>
    /// Represents Pointer type
    /// </summary>
    [DebuggerDisplay("fqn = {" + nameof(FullNameIdentifier) + "." + nameof(CasePreservingIdentifier.OptEscapedValue) + "}, type = PTR, target = {" + nameof(TargetType) + "}")]
    public class PointerType : Type
    {
        /// <summary>
        /// The type pointed at. It may be null.
        /// </summary>
        private Type m_TargetType;

        /// <summary>
        /// The target which the pointer is pointing at
        /// </summary>
        public Type TargetType
        {
            get => m_TargetType;
            set => m_TargetType = value;
        }

        protected override bool CanHoldChildren => false;
    }
}
