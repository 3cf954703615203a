/*
 * Adapts transform types to the dataset editor. Such types have no parts, so all their state lives
 * in a TransformContext holding the transform kind, the underlying type and the transform
 * arguments. InitializeContextAndParts builds that context from existing TransformTypeParameters,
 * and CreateContextAndParts starts a linear transform. CreateParameters reads the kind, type and
 * arguments back out of the context.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;

namespace RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor
{
    internal sealed class TransformKindViewAdapter : ITypeKindViewAdapter
    {
        public static readonly TransformKindViewAdapter Instance = new TransformKindViewAdapter();

        public TypeKind Kind { get; } = TypeKind.Transform;
        public bool CanHostParts => false;

        public bool CanCreatePartFor(IRalrovoSerializable o, TypeNodeView target) => false;

        public (TypeParametersContext context, IEnumerable<ITypeEditorEntryView> parts) CreateContextAndParts(
            TypeParametersContext oldContext = null, IEnumerable<ITypeEditorEntryView> oldParts = null)
        {
            // A new transform defaults to LinearTransform with an empty part list.
            return (new TransformContext(TransformKind.LinearTransform), Enumerable.Empty<ITypeEditorEntryView>());
        }

        /// <summary>
        /// Throws because a transform node never has parts.
        /// </summary>
        public ITypeEditorEntryView CreateNewPartView() => throw new NotSupportedException();

        public TypeParametersBase CreateParameters(TypeNodeView nodeView)
        {
            var context = nodeView.TypeContext as TransformContext;
            // When no underlying type is set, it becomes an unresolved reference named
            // "unresolved" instead of null. The arguments are collected from the context's
            // TransformArgsContext.
            return new TransformTypeParameters
            {
                UnderlyingType = context?.UnderlyingType ?? TypeReference.Unresolved("unresolved"),
                TransformKind = context.TransformKind,
                TransformArgs = context.TransformArgsContext.Args(),
            };
        }

        /// <summary>
        /// Throwing here matches CanCreatePartFor returning false, and GenerateParts likewise
        /// yields nothing for any parameters.
        /// </summary>
        public ITypeEditorEntryView CreatePartFor(IRalrovoSerializable o, TypeNodeView target) => throw new NotSupportedException();
        public IEnumerable<ITypeEditorEntryView> GenerateParts(TypeParametersBase parameters) => Enumerable.Empty<ITypeEditorEntryView>();

        public (TypeParametersContext context, IEnumerable<ITypeEditorEntryView> parts) InitializeContextAndParts(TypeNode node)
        {
            TransformTypeParameters parameters = node.TypeParameters as TransformTypeParameters;
            if(parameters == null)
            {
                // Throws unless the node already carries TransformTypeParameters.
                throw new InvalidOperationException();
            }

            TransformContext context = new TransformContext(parameters);
            var parts = GenerateParts(parameters);

            return (context, parts);
        }
    }
}
