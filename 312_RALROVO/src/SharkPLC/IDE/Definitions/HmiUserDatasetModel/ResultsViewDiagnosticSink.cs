/*
 * Sends diagnostics to the IDE results view. Each diagnostic becomes a trace entry: a type target
 * names the type as the item and adds its member path as a sub-item when present, while an
 * instance target names only the instance. The entry is then emitted at the matching severity. A
 * severity outside Info, Warning and Error emits nothing, and an unknown target kind throws.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel
{
    /// <summary>
    /// An <see cref="IDiagnosticSink"/> which writes diagnostics to the results view.
    /// </summary>
    public sealed class ResultsViewDiagnosticSink : IDiagnosticSink
    {
        public static readonly ResultsViewDiagnosticSink Instance = new();

        private ResultsViewDiagnosticSink() { }

        public void Report(Diagnostic d)
        {
            // The entry is built before the severity switch, so an unhandled target kind throws
            // even when the severity would emit nothing.
            var entry = Entry(d);
            
            switch (d.Severity)
            {
                case DiagnosticSeverity.Info:
                    CommonTaskHelpers.EmitInfo(entry);
                    break;
                case DiagnosticSeverity.Warning:
                    CommonTaskHelpers.EmitWarning(entry);
                    break;
                case DiagnosticSeverity.Error:
                    CommonTaskHelpers.EmitError(entry);
                    break;
            }
        }

        /// <summary>
        /// A minimal property source whose only defined property is the item name. It lets a plain
        /// string appear as the item or sub-item of a trace entry.
        /// </summary>
        private readonly struct NameProxy : IPropertyDefinitionOverride
        {
            public NameProxy(string name)
            {
                Name = name;
            }

            public string Name { get; }

            /// <summary>
            /// Any property other than the name returns null, the default for object.
            /// </summary>
            public object Get(PropertyDefinitionBase prop)
            {
                if (prop == ItemProperties.NameProperty) {
                    return Name;
                }
                return default;
            }

            /// <summary>
            /// Writes are ignored and no value counts as non-default, so the proxy always shows the
            /// name it was built with.
            /// </summary>
            public bool HasDefaultValue(PropertyDefinitionBase prop) => false;
            public bool IsDefinedFor(PropertyDefinitionBase prop) => prop == ItemProperties.NameProperty;
            public void Refresh() {}
            public void Set(PropertyDefinitionBase prop, object value) {}
            public bool TryGetNonDefaultValue(PropertyDefinitionBase prop, out object value)
            {
                value = null;
                return false;
            }
        }

        private static CommonTraceEntryContent Entry(Diagnostic d)
        {
            switch (d.Target.Kind)
            {
                case DiagnosticTargetKind.Type:
                    // A member target created through DiagnosticTarget.Member has a Path, which
                    // appears as one sub-item under the type name.
                    return new CommonTraceEntryContent
                    {
                        Category = "",
                        Item = new NameProxy(d.Target.Name),
                        SubItems = d.Target.Path is not null ? new object[] { new NameProxy(d.Target.Path) } : [],
                        Message = d.Message
                    };
                case DiagnosticTargetKind.Instance:
                    return new CommonTraceEntryContent
                    {
                        Category = "",
                        Item = new NameProxy(d.Target.Name),
                        SubItems = [],
                        Message = d.Message
                    };
                default:
                    // Target kinds other than Type and Instance are rejected with an exception.
                    throw Exceptions.UnhandledEnumValue(nameof(d.Target.Kind), d.Target.Kind, "Unhandled enum value");
            }
        }
    }
}
