/*
 * Represents a program with a prototype whose variables and methods are stored among its children.
 * Variables and Methods filter the children by type in child order. HasMethod and GetMethod scan
 * Methods for the first method of a given MethodType, so any later method of the same type is
 * never returned.
 */
using System.Collections.Generic;

namespace RALROVO.SharkPLC.Compiler.STLib
{
    public class Program : LibraryElement, ICallable
    {
        private FunctionPrototype m_Prototype;

        public FunctionPrototype Prototype { get => m_Prototype; set => m_Prototype = value; }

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

        public IEnumerable<Method> Methods
        {
            get
            {
                foreach (var child in Children)
                    if (child is Method method)
                        yield return method;
            }
        }

        #endregion

        public bool HasInit => HasMethod(MethodType.Init);

        public bool HasFinish => HasMethod(MethodType.Finish);

        public bool HasMethod(MethodType type)
        {
            foreach (var method in Methods)
                if (method.MethodType == type)
                    return true;

            return false;
        }

        /// <summary>
        /// Returns null when no child method has the requested type.
        /// </summary>
        public Method GetMethod(MethodType type)
        {
            foreach (var method in Methods)
                if (method.MethodType == type)
                    return method;
            return null;
        }
    }
}
