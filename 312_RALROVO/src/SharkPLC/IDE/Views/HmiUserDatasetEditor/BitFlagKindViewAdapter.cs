/*
 * Adapts bit-flag type definitions to the dataset editor. It turns a node's BitFlagTypeParameters
 * into a BitFlagsContext plus one BitFlagView per flag, and folds the edited views back into
 * parameters. InitializeContextAndParts loads an existing node, CreateContextAndParts starts an
 * empty one, and CreateParameters writes the result. A FixedSize of -1 means "not fixed"
 * throughout, so IsFixedSize is derived from it and never stored on its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;

namespace RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor
{
    internal sealed class BitFlagKindViewAdapter : ITypeKindViewAdapter
    {
        /// <summary>
        /// Single shared instance handed out by TypeKindAdapters.GetAdapter; the class keeps no
        /// per-node state, so one instance serves every node.
        /// </summary>
        public static readonly BitFlagKindViewAdapter Instance = new BitFlagKindViewAdapter();

        public TypeKind Kind { get; } = TypeKind.BitFlags;
        public bool CanHostParts => true;

        public bool CanCreatePartFor(IRalrovoSerializable o, TypeNodeView target)
        {
            return o is BitFlag;
        }

        public ITypeEditorEntryView CreatePartFor(IRalrovoSerializable o, TypeNodeView target)
        {
            if(o is BitFlag bitFlag)
            {
                return new BitFlagView(bitFlag);
            }

            throw new ArgumentException(nameof(o));
        }

        public (TypeParametersContext context, IEnumerable<ITypeEditorEntryView> parts) InitializeContextAndParts(TypeNode node)
        {
            // Throws if the node's parameters are missing or of another kind, so this must only be
            // called for a node that already holds bit-flag parameters.
            BitFlagTypeParameters parameters = node.TypeParameters as BitFlagTypeParameters;
            if(parameters == null)
            {
                throw new InvalidOperationException();
            }

            BitFlagsContext context = new BitFlagsContext()
            {
                FixedSize = parameters.FixedSize,
                IsFixedSize = parameters.FixedSize != -1,
            };

            var parts = GenerateParts(parameters);

            return (context, parts);
        }

        public (TypeParametersContext context, IEnumerable<ITypeEditorEntryView> parts) CreateContextAndParts(TypeParametersContext oldContext = null,
            IEnumerable<ITypeEditorEntryView> oldParts = null)
        {
            // Starts with FixedSize -1 (not fixed) and an empty part list; the old context and
            // parts passed in are not read.
            BitFlagsContext newContext = new BitFlagsContext()
            {
                FixedSize = -1,
            };
            List<BitFlagView> newParts = new List<BitFlagView>();

            return (newContext, newParts);
        }

        public ITypeEditorEntryView CreateNewPartView()
        {
            // A length of 1 gives a new flag a nonzero width; its offset does not matter because
            // CreateParameters reassigns every offset.
            return new BitFlagView(new BitFlag { BitLength = 1, BitOffset = -1 });
        }

        public TypeParametersBase CreateParameters(TypeNodeView nodeView)
        {
            var bitFlagViews = nodeView.Parts.OfType<BitFlagView>().ToList();
            var context = nodeView.TypeContext;

            // Offsets are packed in part order from bit 0, so lengths 1, 3 and 2 give offsets 0, 1
            // and 4. The BitFlag objects held by the views are changed in place.
            int bitOffset = 0;
            var flags = new BitFlag[bitFlagViews.Count];
            for(int i = 0; i < bitFlagViews.Count; i++)
            {
                var f = bitFlagViews[i].BitFlag;
                f.BitOffset = bitOffset;
                bitOffset += f.BitLength;
                flags[i] = f;
            }

            return new BitFlagTypeParameters()
            {
                FixedSize = (context as BitFlagsContext)?.FixedSize ?? -1,
                Flags = flags,
            };
        }

        public IEnumerable<ITypeEditorEntryView> GenerateParts(TypeParametersBase parameters)
        {
            if(!(parameters is BitFlagTypeParameters byteArrParams))
            {
                return Enumerable.Empty<ITypeEditorEntryView>();
            }

            // Select is lazy, so each enumeration builds fresh BitFlagView objects that wrap the
            // same BitFlag instances.
            return byteArrParams.Flags.Select(f => new BitFlagView(f));
        }
    }
}
