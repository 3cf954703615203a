/*
 * Represents a method with a prototype, a virtual flag and a MethodType kind, and keeps its
 * variables among the element's children. Variables filters the children by type lazily and in
 * child order, so it reflects the children as they are at iteration time.
 */
using System.Collections.Generic;
using static RALROVO.SharkPLC.Compiler.Utilities.Formatters;
using JetBrains.Annotations;

namespace RALROVO.SharkPLC.Compiler.STLib
{
    public class Method : LibraryElement, ICallable
    {
        #region State

        private List<Variable> m_Variables = new List<Variable>();
        private FunctionPrototype m_Prototype;
        private bool m_Virtual;
        private MethodType m_MethodType;

        #endregion

        #region API

        public FunctionPrototype Prototype
        {
            get => m_Prototype;
            set => m_Prototype = value;
        }

        #region Children

        public IEnumerable<Variable> Variables
        {
            get
            {
                foreach (var child in Children)
                    if (child is Variable variable)
                        yield return variable;
            }
        }

        #endregion

        public bool Virtual
        {
            get => m_Virtual;
            set => m_Virtual = value;
        }

        public MethodType MethodType
        {
            get => m_MethodType;
            set => m_MethodType = value;
        }

        #endregion
    }
}
