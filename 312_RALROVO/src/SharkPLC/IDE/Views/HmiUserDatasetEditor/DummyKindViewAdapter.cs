/*
 * Fallback adapter for type kinds with no editable parts, and it reports itself as Native. It
 * never hosts parts and returns one shared empty context for every node. It throws from each
 * member that would create a part view or parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;

namespace RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor
{
    public sealed class DummyKindViewAdapter : ITypeKindViewAdapter
    {
        public static DummyKindViewAdapter Instance = new DummyKindViewAdapter();

        /// <summary>
        /// This one context object is returned by both context methods to every caller, so any
        /// change made to it is seen everywhere.
        /// </summary>
        private static TypeParametersContext s_DummyContext = new TypeParametersContext();

        public TypeKind Kind { get; } = TypeKind.Native;
        public bool CanHostParts => false;

        public bool CanCreatePartFor(IRalrovoSerializable o, TypeNodeView target) => false;

        public ITypeEditorEntryView CreatePartFor(IRalrovoSerializable o, TypeNodeView target)
        {
            // Part creation throws, which matches CanHostParts and CanCreatePartFor both being
            // false.
            throw new InvalidOperationException(nameof(DummyKindViewAdapter));
        }

        public (TypeParametersContext context, IEnumerable<ITypeEditorEntryView> parts) InitializeContextAndParts(TypeNode node)
        {
            return (s_DummyContext, Enumerable.Empty<ITypeEditorEntryView>());
        }

        public (TypeParametersContext context, IEnumerable<ITypeEditorEntryView> parts) CreateContextAndParts(
            TypeParametersContext oldContext = null, IEnumerable<ITypeEditorEntryView> oldParts = null)
        {
            return (s_DummyContext, Enumerable.Empty<ITypeEditorEntryView>());
        }

        public ITypeEditorEntryView CreateNewPartView()
        {
            throw new InvalidOperationException(nameof(DummyKindViewAdapter));
        }

        public TypeParametersBase CreateParameters(TypeNodeView nodeView)
        {
            // Throws, so a node handled by this adapter cannot have its parameters rebuilt through
            // it.
            throw new InvalidOperationException(nameof(DummyKindViewAdapter));
        }

        public IEnumerable<ITypeEditorEntryView> GenerateParts(TypeParametersBase parameters)
        {
            return Enumerable.Empty<ITypeEditorEntryView>();
        }
    }
}
