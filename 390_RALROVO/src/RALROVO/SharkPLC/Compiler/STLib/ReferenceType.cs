using System.Diagnostics;
using RALROVO.SharkPLC.Compiler.Utilities;
using JetBrains.Annotations;

namespace RALROVO.SharkPLC.Compiler.STLib
{
    /// <summary>
    /// Represents the semantic type of references
    /// </summary>
    [DebuggerDisplay("fqn = {" + nameof(FullNameIdentifier) + "."+nameof(CasePreservingIdentifier.OptEscapedValue)+"}, type = REF, target = {" + nameof(TargetType) + "}")]
    public class ReferenceType : Type
    {
        #region Implementation

        #region State

        /// <summary>
        /// The type the reference refers to. It can be null until resolution.
        /// </summary>
        private Type m_TargetType;

        #endregion

        #endregion

        #region API

        /// <summary>
        /// The target which the reference is referencing
        /// </summary>
        public Type TargetType
        {
            get => m_TargetType;
            set => m_TargetType = value;
        }

        protected override bool CanHoldChildren => false;

        #endregion
    }
}
