/*
 * Models a library function that can be called: it holds a prototype, a built-in flag and class
 * name that only the internal constructor sets, and a lazy view of the Variable elements among its
 * children.
 */
using System.Collections.Generic;

using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.SharkPLC.Compiler.STLib
{
    public class Function : LibraryElement, ICallable
    {
        private FunctionPrototype m_Prototype;
        public FunctionPrototype Prototype { get { return m_Prototype; } set { m_Prototype = value; } }

        public Function() : base() { }
        /// <summary>
        /// The public constructor leaves IsBif false and BifClassName null, so only code in this
        /// assembly can mark a function as built-in.
        /// </summary>
        internal Function(bool isbif, string bifclassname) 
        {
            IsBif = isbif;
            BifClassName = bifclassname;
        }

        private bool m_IsBif;
        public bool IsBif { get { return m_IsBif; } private set { m_IsBif = value; } }

        private string m_BifClassName;
        public string BifClassName { get { return m_BifClassName; } private set { m_BifClassName = value; } }

        /// <summary>
        /// The sequence is evaluated anew on each enumeration and keeps the order of Children, so
        /// later changes to Children show up.
        /// </summary>
        public IEnumerable<Variable> Variables
        {
            get
            {
                foreach (var item in this.Children)
                {
                    if (item is Variable)
                        yield return (Variable)item;
                }
            }
        }
    }
}
