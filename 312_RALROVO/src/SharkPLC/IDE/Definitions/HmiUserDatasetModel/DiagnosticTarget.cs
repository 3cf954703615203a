using System;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel
{
    /// <summary>
    /// Identifies the context in which a <see cref="Diagnostic"/> occurred.
    /// </summary>
    public readonly struct DiagnosticTarget
    {
        /// <summary>
        /// Gets the <see cref="DiagnosticTargetKind"/>.
        /// </summary>
        public DiagnosticTargetKind Kind { get; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <remarks>
        /// This represents the type name for type level diagnostic targets, or instance name for instance level targets.
        /// </remarks>
        public string Name { get; }

        /// <summary>
        /// Gets the path.
        /// </summary>
        /// <remarks>
        /// This only needs to specify one level of nesting, for example "TypeName.root.child.grandchild" is valid, but "TypeName.root.child.grandchild.value" is not, and would result in 'child.gramdchild.value'.
        /// </remarks>
        public string Path { get; }

        private DiagnosticTarget(DiagnosticTargetKind kind, string name, string path)
        {
            Kind = kind;
            Name = name;
            Path = path;
        }

        /// <summary>
        /// Instance targets ignore Path; a type target with a Path is described as a member of that
        /// type.
        /// </summary>
        public string Describe() => Kind == DiagnosticTargetKind.Instance ? SH.Format(GT._("Instance '{0}'"), Name) : Path is not null ? SH.Format(GT._("Member '{0}' of Type '{1}'"), Path, Name) : SH.Format(GT._("Type '{0}'"), Name);

        /// <summary>
        /// Creates a diagnostic target representing a type.
        /// </summary>
        /// <param name="name">The type name.</param>
        public static DiagnosticTarget Type(string name) => new(DiagnosticTargetKind.Type, name, null);

        /// <summary>
        /// Creates a diagnostic target representing an instance.
        /// </summary>
        /// <param name="name">The instance name.</param>
        public static DiagnosticTarget Instance(string name) => new(DiagnosticTargetKind.Instance, name, null);

        /// <summary>
        /// A member target keeps the Type kind and differs from a plain type target only by its
        /// non-null Path.
        /// </summary>
        public static DiagnosticTarget Member(string type, string member) => new(DiagnosticTargetKind.Type, type, member);
    }
}
