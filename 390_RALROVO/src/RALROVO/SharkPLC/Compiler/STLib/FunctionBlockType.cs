/*
 * Models a function block type with single inheritance through SuperBlock and a list of
 * implemented interfaces. Its methods are children of the block, told apart by MethodType. Local
 * lookups scan only this block's children. Inherited lookups walk up the SuperBlock chain until a
 * match or a block with no parent. Variables are the block's own Variable children; inherited
 * variables are not included.
 */
using System;
using System.Collections.Generic;
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.SharkPLC.Compiler.STLib
{
    public class FunctionBlockType : Type, ICallable
    {
        private FunctionBlockType m_SuperBlock;
        public FunctionBlockType SuperBlock { get { return m_SuperBlock; } set { m_SuperBlock = value; } }

        private Type m_SuperBlockOrigType;
        public Type SuperBlockOrigType { get { return m_SuperBlockOrigType; } set { m_SuperBlockOrigType = value; } }

        private List<InterfaceType> m_Implements = new List<InterfaceType>();
        public List<InterfaceType> Implements { get { return m_Implements; } }

        /// <summary>
        /// LocalMain looks only at this block, while Main also searches ancestors through
        /// GetMethod.
        /// </summary>
        public Method LocalMain { get {return GetLocalMethod(MethodType.Main); } }
        public Method Main { get { return GetMethod(MethodType.Main); } }
        public IEnumerable<Method> LocalMethods
        {
            get 
            {
                foreach (var item in this.Children)
                {
                    if (item is Method)
                        yield return (Method)item;
                }
            }
        }

        private FunctionPrototype m_Prototype;
        public FunctionPrototype Prototype { get { return m_Prototype; } set { m_Prototype = value; } }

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

        /// <summary>
        /// Reads the flag from Main, which may come from an ancestor, so this block or one of its
        /// ancestors must define a Main method.
        /// </summary>
        public bool Virtual { get { return Main.Virtual; } }
        public bool HasInit { get { return HasMethod(MethodType.Init); } }
        public bool HasFinish { get { return HasMethod(MethodType.Finish); } }
        public bool HasMethod(MethodType type)
        {
            return GetMethod(type) != null;
        }
        /// <summary>
        /// Returns the first local match, or else recurses into SuperBlock. A method declared
        /// locally therefore hides one of the same MethodType higher up. The result is null only
        /// when no block in the chain declares that type.
        /// </summary>
        public Method GetMethod(MethodType type)
        {
            Method m = GetLocalMethod(type);
            if (m == null)
            {
                if (SuperBlock == null)
                    return null;
                else
                    m = SuperBlock.GetMethod(type);
            }
            return m;
        }
        public bool HasLocalMethod(MethodType type)
        {
            return GetLocalMethod(type) != null;
        }
        /// <summary>
        /// Scans the Method children in order and returns the first one whose MethodType matches,
        /// so any later duplicates are never returned.
        /// </summary>
        public Method GetLocalMethod(MethodType type)
        {
            foreach (var item in this.LocalMethods)
            {
                if (item.MethodType == type)
                    return item;
            }
            return null;
        }
    }
}
