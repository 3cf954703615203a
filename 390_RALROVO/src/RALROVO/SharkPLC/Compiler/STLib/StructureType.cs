/*
 * Represents a structure type whose fields are its StructureField children. Unlike the other types
 * here, it keeps the default that allows children.
 */
using System.Collections.Generic;

namespace RALROVO.SharkPLC.Compiler.STLib
{
    public class StructureType : Type
    {
        #region Children

        public IEnumerable<StructureField> Fields
        {
            get
            {
                foreach (var child in Children)
                    if (child is StructureField @field)
                        yield return @field;
            }
        }

        #endregion
    }
}
