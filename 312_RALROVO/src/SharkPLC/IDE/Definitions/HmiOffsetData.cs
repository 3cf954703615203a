/*
 * Works out where an HMI-exported variable sits in a parsed executable image, optionally narrowed
 * by a field path. The result holds the variable's byte offset, its size, its communication UID
 * and any data type section met along the path. The constructor joins the link's own field path
 * with an extra offset path and asks HmiExportOffsetCache for the offset, length and UID. It
 * clears IsCorrect if the link is not an exportable variable link or if either lookup fails. Two
 * shared static instances stand for an invalid result and for a placeholder that counts as
 * correct.
 */
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public class HmiOffsetData
    {
        /// <summary>
        /// False when the link is not exportable or when either cache lookup returns false; check
        /// it before trusting Offset, Size or UID.
        /// </summary>
        public bool IsCorrect;
        public uint Size;
        public uint Offset;
        public uint UID;

        /// <summary>
        /// Path which is bound to that way, how was it declared in IDE.
        /// For example, when we search FieldPah=a.b.c and VarId=D, full path will be D.a.b.c.
        /// </summary>
        public string FullPath;
        /// <summary>
        /// Stays null, like FullPath and TypeSection, when the constructor returns early for a
        /// non-exportable link.
        /// </summary>
        public IIdentifier SharkVarId;
        /// <summary>
        /// If we have any datatype inside declaration chain (ISVec - D.a.b, for example), TypeSection will be setted.
        /// </summary>
        public DataTypeSection TypeSection;
        /// <summary>
        /// Gives CanonicalIdentifier.Empty when no data type section was recorded.
        /// </summary>
        public IIdentifier StType
        {
            get
            {
                return (IIdentifier)TypeSection?.GetFullNameIdentifier() ?? CanonicalIdentifier.Empty;
            }
        }

        public HmiOffsetData(IHmiLinkBase link, ImageParser.Image image, IdMap idMap, ExecutableImage.CommunicationUidSection uidSection = null)
            : this(link, null, image, idMap, uidSection)
        { }

        public HmiOffsetData(IHmiLinkBase link, IIdentifier linkOffsetPath, ImageParser.Image image, IdMap idMap, ExecutableImage.CommunicationUidSection uidSection = null)
        {
            var baseLink = link as IHmiExportableVariableLink;
            if (baseLink == null)
            {
                IsCorrect = false;
                return;
            }

            var sharkId = baseLink.SharkVarId;
            var path = baseLink.FieldPath;

            // Example: a FieldPath of a.b and an offset path of c are joined and re-parsed as
            // a.b.c; with no FieldPath, c is used alone.
            if (linkOffsetPath != null)
            {
                if (path != null)
                {
                    path = IdentifierHelpers.Parse(path.EscapedValue + "." + linkOffsetPath.EscapedValue, true);
                }
                else
                {
                    path = linkOffsetPath;
                }
            }

            // Offset, Size and TypeSection are written through out parameters even when the lookup
            // fails. The UID check that follows can only clear IsCorrect, never set it.
            IsCorrect = HmiExportOffsetCache.GetOffsetAndLength(image, sharkId, path, out Offset, out Size, out TypeSection);
            if (!HmiExportOffsetCache.GetUID(sharkId, image, idMap, uidSection, out UID))
            {
                IsCorrect = false;
            }

            SharkVarId = sharkId;
            // Built from the unescaped Value of both identifiers, not EscapedValue.
            this.FullPath = sharkId.Value + (path != null ? "." + path.Value : string.Empty);
        }

        private HmiOffsetData() { }

        /// <summary>
        /// Invalid and Placeholder are single shared instances, so a write to their public fields
        /// is seen by every holder.
        /// </summary>
        public static HmiOffsetData Invalid { get; } = new HmiOffsetData() { IsCorrect = false, SharkVarId = CanonicalIdentifier.Empty, FullPath = string.Empty };
        public static HmiOffsetData Placeholder { get; } = new HmiOffsetData() { IsCorrect = true, SharkVarId = CanonicalIdentifier.Empty, FullPath = "Placeholder" };
    }
}
