using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.StTypeDescriptors;
using RALROVO.SharkPLC.ImageParser;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.Core.Extensions
{
    public static partial class TypeExtensions
    {
        /// <summary>
        /// The first section of the given kind along the DerivedTypeSection chain, the section itself
        /// first; null when there is none (written from the callers in 419 and 156, as
        /// IsEnumType walks the chain).
        /// </summary>
        public static TSection FindTypeSection<TSection>(this DataTypeSection typeSection)
            where TSection : DataTypeSection
        {
            while (typeSection != null)
            {
                if (typeSection is TSection found)
                    return found;
                typeSection = (typeSection as DerivedTypeSection)?.Type;
            }
            return null;
        }
    }
}
