/*
 * Records a type reference whose target could not be bound, keeping the target's name parts in
 * Target.
 */
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.SharkPLC.Compiler.STLib
{
    /// <summary>
    /// Semantic Representation of an unresolved Type
    /// </summary>
    public class UnresolvedType : Type
    {
        #region Implementation

        #region State

        private string[] m_Target;

        #endregion


        #endregion

        #region API

        public string[] Target
        {
            get => m_Target;
            set => m_Target = value;
        }

        protected override bool CanHoldChildren => false;

        #endregion

        #region Construction

        /// <summary>
        /// The instance belongs to InvalidLibrary and points at that library's default namespace
        /// without being added to its children. Because the parent is that default namespace, the
        /// full name is just the generated name: unresolved_type_ followed by a random id.
        /// </summary>
        public UnresolvedType(string[] targettype) : base(Library.InvalidLibrary)
        {
            Target = targettype;
            ParentElement = Library.InvalidLibrary.DefaultNamespace;
            NameIdentifier = CasePreservingIdentifier.Create("unresolved_type_" + BackendHelpers.GenerateRandomId());
        }

        #endregion
    }
}
