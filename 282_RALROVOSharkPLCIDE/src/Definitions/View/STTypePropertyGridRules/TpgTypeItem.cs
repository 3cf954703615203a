/*
 * Records one known type for a type descriptor: its identifier, the elementary type it maps to, an
 * exceptions flag and a partial-name flag.
 */
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.SharkPLC.IDE.Definitions.View.STTypePropertyGridRules
{
    public class TpgTypeItem
    {
        public IIdentifier TypeName { get; internal set; }
        public ElementaryType NativeType { get; internal set; }
        public bool Exceptions { get; internal set; }
        public bool PartialTypeName { get; internal set; }

        /// <summary>
        /// partialTypeName defaults to false. The setters are internal, so code outside this
        /// assembly cannot change an item after construction.
        /// </summary>
        public TpgTypeItem(IIdentifier typeName, ElementaryType nativeType, bool exceptions, bool partialTypeName = false)
        {
            TypeName = typeName;
            NativeType = nativeType;
            Exceptions = exceptions;
            PartialTypeName = partialTypeName;
        }
    }
}
