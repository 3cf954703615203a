/*
 * A cloneable, serializable processor template. TryGetDocument reports through its bool whether it
 * produced an AvalonEdit document, while RefreshDocumentAndMappings outputs one with no flag.
 * NameMap maps names to item references and is read-only to callers.
 */
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;
using ICSharpCode.AvalonEdit.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.Processors
{
    public interface IProcessorTemplate : IRalrovoSerializable, ICloneable
    {
        bool TryGetDocument( out TextDocument document);

        void RemapDataPoints(IDictionary<string, ItemReference> map);

        void RefreshDocumentAndMappings(out TextDocument document);

        IReadOnlyDictionary<string, ItemReference> NameMap { get; }
    }
}
