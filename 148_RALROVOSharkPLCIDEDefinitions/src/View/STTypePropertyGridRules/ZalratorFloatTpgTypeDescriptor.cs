using System.Collections.Generic;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.SharkPLC.IDE.Definitions.View.STTypePropertyGridRules
{
    /// <summary>
    /// Property-grid descriptor for the vendor's real structure type.
    /// </summary>
    public class ZalratorFloatTpgTypeDescriptor : FloatTpgTypeDescriptor
    {
        private static readonly IIdentifier m_NamespaceForZalrator =
            CanonicalCompoundIdentifier.Create(new List<string> { "lib", "zalrator" });
                
        /// <summary>
        /// A single entry maps lib.zalrator.TpgStructReal to Real, with the same flags as the
        /// unsigned entries.
        /// </summary>
        public ZalratorFloatTpgTypeDescriptor():base(
            new[]
            {
                new TpgTypeItem(CanonicalCompoundIdentifier.Create(m_NamespaceForZalrator, CanonicalIdentifier.Create("TpgStructReal")), Compiler.STLib.ElementaryType.Real, false, true),
            })
        {
        }
    }
}
