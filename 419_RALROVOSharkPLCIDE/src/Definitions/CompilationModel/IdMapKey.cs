using System;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.SharkPLC.IDE.Definitions.CompilationModel
{
    /// <summary>
    /// The key of a controller's persistent variable id map (<see cref="IdMap"/>): the canonical full
    /// name of a variable, stored as its escaped value (Item1) and parsed back on load.
    /// </summary>
    public sealed class IdMapKey : Tuple<CanonicalCompoundIdentifier>
    {
        public IdMapKey(CanonicalCompoundIdentifier fullName)
            : base(fullName)
        {
        }

        private static CanonicalCompoundIdentifier ToCanonical(IIdentifier fullName)
        {
            var canonical = fullName.CanonicalForm;
            return canonical as CanonicalCompoundIdentifier ?? CanonicalCompoundIdentifier.Create(new[] { canonical }, false);
        }

        public static IdMapKey Create(LibraryElement element) => new IdMapKey(ToCanonical(element.FullNameIdentifier));

        /// <summary>A variable model's key is its root variable's.</summary>
        public static IdMapKey Create(VariableModel variable) => Create(variable.VariableParentOrSelf);

        public static IdMapKey Create(VariableSection section) => new IdMapKey(ToCanonical(section.GetFullNameIdentifier()));
    }
}
