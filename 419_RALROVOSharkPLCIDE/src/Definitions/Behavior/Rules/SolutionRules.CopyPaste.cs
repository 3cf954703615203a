using System.Buffers;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules
{
    public static partial class SolutionRules
    {
        /// <summary>
        /// (written from the HMI bundlers, 357): the content a copy of the item carries, its document
        /// as stored (else, for an item whose content is a part of its own such as an image resource, its first
        /// standalone part's document), in a buffer rented from <paramref name="pool"/> that the caller returns;
        /// only the first <paramref name="contentSize"/> bytes are the content. Null where the item has none.
        /// </summary>
        public static byte[] GetCopyPasteDocumentContent(Item item, ArrayPool<byte> pool, out int contentSize)
        {
            contentSize = 0;
            var document = item.GetDocument() as IPersistentDocument;
            if (document == null && MetadataProperties.StandaloneParts.IsDefinedFor(item))
                document = MetadataProperties.StandaloneParts.Get(item).Select(part => part.GetPartDocument(item)).FirstOrDefault(part => part != null);
            if (document == null)
                return null;

            using (var snapshot = document.GetSnapshot())
            {
                contentSize = (int)snapshot.Length;
                var buffer = pool.Rent(contentSize);
                snapshot.Read(buffer, 0, contentSize);
                return buffer;
            }
        }
    }
}
