using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.View.STTypePropertyGridRules
{
    /// <summary>
    /// Maps the unsigned structure types in the lib.zalrator namespace to their elementary types for
    /// the property grid.
    /// </summary>
    public class ZalratorUintTpgTypeDescriptor : UintTpgTypeDescriptor
    {
        private static readonly IIdentifier m_NamespaceForZalrator =
            CanonicalCompoundIdentifier.Create(new List<string> { "lib", "zalrator" });

        /// <summary>
        /// Each entry pairs a structure name with the elementary type it stands for, e.g.
        /// lib.zalrator.TpgStructUdint with Udint.
        /// </summary>
        public ZalratorUintTpgTypeDescriptor()
            : base(new[]
            {                            
                new TpgTypeItem(CanonicalCompoundIdentifier.Create(m_NamespaceForZalrator, CanonicalIdentifier.Create("TpgStructUint")), Compiler.STLib.ElementaryType.Uint, false, true),
                new TpgTypeItem(CanonicalCompoundIdentifier.Create(m_NamespaceForZalrator, CanonicalIdentifier.Create("TpgStructUdint")), Compiler.STLib.ElementaryType.Udint, false, true),
            })
        {
        }
    }
}
