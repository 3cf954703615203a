/*
 * Defines a processor template that can be serialized and cloned. It can hand out an AvalonEdit
 * text document, and it exposes a read-only map from names to item references.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using ICSharpCode.AvalonEdit.Document;
using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.Processors
{
    public interface IProcessorTemplate : IRalrovoSerializable, ICloneable
    {
        bool TryGetDocument(out TextDocument document);

        /// <summary>
        /// Receives a dictionary from names to item references.
        /// </summary>
        void RemapDataPoints(IDictionary<string, ItemReference> map);

        void RefreshDocumentAndMappings(out TextDocument document);

        IReadOnlyDictionary<string, ItemReference> NameMap { get; }
    }
}
