/*
 * Adapts enum type definitions to the dataset editor. EnumTypeParameters become an EnumContext
 * holding the underlying type, plus one MemberView per member. Edited views are folded back into
 * parameters, and member order follows part order in both directions. A new enum starts with
 * UInt16 as its underlying type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;

namespace RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor
{
    internal sealed class EnumKindViewAdapter : ITypeKindViewAdapter
    {
        public static readonly EnumKindViewAdapter Instance = new EnumKindViewAdapter();

        public TypeKind Kind { get; } = TypeKind.Enum;
        public bool CanHostParts => true;

        public bool CanCreatePartFor(IRalrovoSerializable o, TypeNodeView target)
        {
            // Only Member objects can become parts of an enum node.
            return o is Member;
        }

        public ITypeEditorEntryView CreatePartFor(IRalrovoSerializable o, TypeNodeView target)
        {
            if(o is Member m)
            {
                return new MemberView(m);
            }

            throw new ArgumentException(nameof(o));
        }

        public (TypeParametersContext context, IEnumerable<ITypeEditorEntryView> parts) CreateContextAndParts(
            TypeParametersContext oldContext = null, IEnumerable<ITypeEditorEntryView> oldParts = null)
        {
            // New enums default to a UInt16 underlying type; the old context and parts passed in
            // are not read.
            var newContext = new EnumContext
            {
                UnderlyingType = new TypeReference(NativeTypeNode.UInt16),
            };
            List<MemberView> newParts = new List<MemberView>();

            return (newContext, newParts);
        }

        public (TypeParametersContext context, IEnumerable<ITypeEditorEntryView> parts) InitializeContextAndParts(TypeNode node)
        {
            // Throws unless the node already carries EnumTypeParameters.
            EnumTypeParameters parameters = node.TypeParameters as EnumTypeParameters;
            if(parameters == null)
            {
                throw new InvalidOperationException();
            }

            EnumContext context = new EnumContext
            {
                UnderlyingType = parameters.UnderlyingType,
            };

            var parts = GenerateParts(parameters);

            return (context, parts);
        }

        public TypeParametersBase CreateParameters(TypeNodeView nodeView)
        {
            // Parts that are not MemberView are skipped, so only members shown as MemberView reach
            // the parameters.
            var members = nodeView.Parts.OfType<MemberView>().Select(view => view.Member).ToArray();
            var parameters = new EnumTypeParameters { Members = members };

            // Without an EnumContext, the underlying type becomes an unresolved reference instead
            // of null.
            parameters.UnderlyingType = (nodeView.TypeContext as EnumContext)?.UnderlyingType ?? new TypeReference(TypeNode.UnresolvedInstance);
            return parameters;
        }

        public IEnumerable<ITypeEditorEntryView> GenerateParts(TypeParametersBase parameters)
        {
            if(!(parameters is EnumTypeParameters enumParams))
            {
                return Enumerable.Empty<ITypeEditorEntryView>();
            }

            // This is a lazy projection, so each enumeration creates new MemberView objects.
            return enumParams.Members.Select(m => new MemberView(m));
        }

        public ITypeEditorEntryView CreateNewPartView()
        {
            // Uses MemberView's parameterless constructor, unlike CreatePartFor, which wraps an
            // existing Member.
            return new MemberView();
        }
    }
}
