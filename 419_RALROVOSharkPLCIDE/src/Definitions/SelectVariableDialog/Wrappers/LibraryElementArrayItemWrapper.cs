/*
 * Represents one element of an array variable, addressed by its index list, as a row in the
 * selection dialog. It reuses the base wrapper around the array's library element and overrides
 * only the name, the kind label and the type.
 */
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.Core.Gettext;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers
{
    [System.Diagnostics.DebuggerDisplay("LibraryElementArrayItem: {Name} ({TypeName})")]
    public class LibraryElementArrayItemWrapper:LibraryElementWrapper
    {
        /// <summary>
        ///     Возвращает индексы, по которым мы получили этот тип
        /// </summary>
        public IEnumerable<Int32> Indexes => m_Indexes;

        /// <summary>
        /// The parent array goes to the base, so Element still points at the array variable, not at
        /// the item.
        /// </summary>
        public LibraryElementArrayItemWrapper(IEnumerable<Int32> indexes, LibraryElement parentArray):base(parentArray)
        {
            // Copied to an array once, so later changes to the source sequence do not affect Name;
            // indexes 2 and 5 give the name "[2,5]".
            m_Indexes = indexes.ToArray();
        }

        /// <summary>
        ///     Название.
        /// </summary>
        public override string Name => $"[{string.Join(",", m_Indexes)}]";

        /// <summary>
        /// Тип итема.
        /// </summary>
        public override string FieldType => GT._("Local");


        /// <summary>
        /// Возвращает тип значения.
        /// </summary>
        public override Compiler.STLib.Type Type
        {
            get {
                // Takes the item type from the array variable's ArrayType. If the element is not a
                // variable with an array type, the result is null and the base TypeName then comes
                // out empty.
                if(Element is Variable variable && variable.Type is ArrayType arrayType&&arrayType.ElementType is Compiler.STLib.Type type) {
                    return type;
                }
                return null;
            }
        }

        private readonly Int32[] m_Indexes;
    }
}
