using System;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.ImageParser;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Definitions.CompilationModel
{
    /// <summary>
    /// The key of a controller's section map (<see cref="CompilationProperties.SectionMapProperty"/>):
    /// a compiled variable or data type section and the library element (or variable model) it was
    /// compiled from meet under the canonical form of their full name.
    /// </summary>
    public sealed class SectionMapKey : IEquatable<SectionMapKey>
    {
        private readonly IIdentifier m_FullName;

        private SectionMapKey(IIdentifier fullName)
        {
            m_FullName = fullName.CanonicalForm;
        }

        public IIdentifier FullName => m_FullName;

        public static SectionMapKey Create(LibraryElement element) => new SectionMapKey(element.FullNameIdentifier);

        public static SectionMapKey Create(Variable variable) => Create((LibraryElement)variable);

        public static SectionMapKey Create(Type type) => Create((LibraryElement)type);

        /// <summary>A variable model's key is its root variable's.</summary>
        public static SectionMapKey Create(VariableModel variable) => Create(variable.VariableParentOrSelf);

        public static SectionMapKey Create(ProgramPartSection section) => new SectionMapKey(section.GetFullNameIdentifier());

        public static SectionMapKey Create(VariableSection section) => Create((ProgramPartSection)section);

        public static SectionMapKey Create(DataTypeSection section) => Create((ProgramPartSection)section);

        public bool Equals(SectionMapKey other) => other != null && m_FullName.Equals(other.m_FullName);

        public override bool Equals(object obj) => Equals(obj as SectionMapKey);

        public override int GetHashCode() => m_FullName.GetHashCode();

        public override string ToString() => m_FullName.EscapedValue;
    }
}
