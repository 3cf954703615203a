/*
 * Represents an interface type. Its Method children are listed lazily from Children, and Extends
 * is a caller-filled list of parent interfaces that the Methods property does not walk.
 */
using RALROVO.SharkPLC.Compiler.Utilities;
using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.Compiler.STLib
{
    public class InterfaceType : Type
    {
        private List<InterfaceType> m_Extends = new List<InterfaceType>();
        public IEnumerable<Method> Methods
        {
            get
            {
                foreach (var item in Children)
                {
                    if(item is Method)
                        yield return (Method)item;
                }
            }
        }
        public List<InterfaceType> Extends { get { return m_Extends; } }
    }
}
