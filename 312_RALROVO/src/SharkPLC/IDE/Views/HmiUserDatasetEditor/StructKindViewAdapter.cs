/*
 * Adapts struct type definitions to the dataset editor. StructTypeParameters become a
 * StructContext with the fixed-size setting plus one FieldView per field, and edited views are
 * folded back into parameters in part order. FixedSize -1 marks a struct without a fixed size, and
 * IsFixedSize is derived from that. Unlike in the bit-flag adapter, field offsets are not
 * recalculated here.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;

namespace RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor
{
    internal sealed class StructKindViewAdapter : ITypeKindViewAdapter
    {
        public static readonly StructKindViewAdapter Instance = new StructKindViewAdapter();

        public TypeKind Kind { get; } = TypeKind.Struct;
        public bool CanHostParts => true;

        public bool CanCreatePartFor(IRalrovoSerializable o, TypeNodeView target)
        {
            // Only Field objects can become parts of a struct node.
            return o is Field;
        }

        public ITypeEditorEntryView CreatePartFor(IRalrovoSerializable o, TypeNodeView target)
        {
            if(o is Field m)
            {
                return new FieldView(m);
            }

            throw new ArgumentException(nameof(o));
        }

        public (TypeParametersContext context, IEnumerable<ITypeEditorEntryView> parts) InitializeContextAndParts(TypeNode node)
        {
            StructTypeParameters parameters = node.TypeParameters as StructTypeParameters;
            if(parameters == null)
            {
                // Throws unless the node already carries StructTypeParameters.
                throw new InvalidOperationException();
            }

            StructContext context = new StructContext()
            {
                FixedSize = parameters.FixedSize,
                IsFixedSize = parameters.FixedSize != -1,
            };

            var parts = GenerateParts(parameters);

            return (context, parts);
        }

        /// <summary>
        /// Unlike in the other adapters, these parameters have no defaults, so both must be passed
        /// even though neither is read.
        /// </summary>
        public (TypeParametersContext context, IEnumerable<ITypeEditorEntryView> parts) CreateContextAndParts(TypeParametersContext oldContext,
            IEnumerable<ITypeEditorEntryView> oldParts)
        {
            StructContext newContext = new StructContext()
            {
                FixedSize = -1,
            };
            List<FieldView> newParts = new List<FieldView>();

            return (newContext, newParts);
        }

        public TypeParametersBase CreateParameters(TypeNodeView nodeView)
        {
            var parts = nodeView.Parts;
            var context = nodeView.TypeContext;

            // Parts that are not FieldView are dropped, and each Field keeps whatever offset it
            // already holds.
            var fields = parts.OfType<FieldView>().Select(view => view.Field).ToArray();
            // If the context is not a StructContext, the size falls back to -1, meaning not fixed.
            return new StructTypeParameters()
            {
                FixedSize = (context as StructContext)?.FixedSize ?? -1,
                Fields = fields,
            };
        }

        public IEnumerable<ITypeEditorEntryView> GenerateParts(TypeParametersBase parameters)
        {
            if(!(parameters is StructTypeParameters structParams))
            {
                return Enumerable.Empty<ITypeEditorEntryView>();
            }

            // This is a lazy projection, so each enumeration creates new FieldView objects.
            return structParams.Fields.Select(f => new FieldView(f));
        }

        public ITypeEditorEntryView CreateNewPartView()
        {
            // A new field starts at offset -1, and nothing in this adapter overwrites that value.
            return new FieldView(new Field(offset: -1));
        }
    }
}
