/*
 * Describes the call signature of a function or function block. The factory keeps only the In, Out
 * and Inout variables, in their original order. Inputs and Outputs expose positions in that list,
 * not the variables themselves. TryGetIndexOfParam maps a parameter name to its position. The
 * dynamic-variable properties are plain settable values, and nothing here checks them against
 * Variables.
 */
using RALROVO.SharkPLC.Compiler.Utilities;
using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.Compiler.STLib
{
    public class FunctionPrototype
    {
        private List<Variable> m_Variables = new List<Variable>();
        public List<Variable> Variables { get { return m_Variables; } }

        public Type ReturnType { get; set; }
        public bool HasReturnValue { get { return ReturnType != null; } }

        public int DynamicVariablesStartingIndex { get; set; }
        public int MinDynamicCount { get; set; }
        public int MaxDynamicCount { get; set; }
        public Type DynamicVariablesType { get; set; }

        /// <summary>
        /// The constructor is private, so instances come only from CreateFunctionPrototype, and
        /// DynamicVariablesStartingIndex begins at 1 unless a caller changes it later.
        /// </summary>
        private FunctionPrototype() { DynamicVariablesStartingIndex = 1; }
        public static FunctionPrototype CreateFunctionPrototype(IEnumerable <Variable> vars, Type returnType)
        {
            var proto = new FunctionPrototype() { ReturnType = returnType };
            // The filter is lazy, but AddRange enumerates it at once, so the list is a snapshot of
            // vars at creation time.
            proto.Variables.AddRange(VariableFilter(vars, m_VarInOutFilter));

            return proto;
        }

        private static Variable.Kind[] m_VarInOutFilter = new Variable.Kind[] { Variable.Kind.In, Variable.Kind.Out, Variable.Kind.Inout };
        /// <summary>
        /// The break after a match yields each variable at most once, even if the kind array lists
        /// the same kind twice.
        /// </summary>
        private static IEnumerable<Variable> VariableFilter(IEnumerable<Variable> vars, Variable.Kind[] kind)
        {
            foreach (var item in vars)
            {
                for (int i = 0; i < kind.Length; i++)
                {
                    if (item.VarKind == kind[i])
                    {
                        yield return item;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// An Inout parameter is both read and written, so its index appears in both Inputs and
        /// Outputs. For example, kinds In, Out, Inout give Inputs 0, 2 and Outputs 1, 2.
        /// </summary>
        public IEnumerable<int> Inputs
        {
            get
            {
                for (int i = 0; i < Variables.Count; i++)
                {
                    if (Variables[i].VarKind == Variable.Kind.In || Variables[i].VarKind == Variable.Kind.Inout)
                        yield return i;
                }
            }
        }
        public IEnumerable<int> Outputs
        {
            get
            {
                for (int i = 0; i < Variables.Count; i++)
                {
                    if (Variables[i].VarKind == Variable.Kind.Out || Variables[i].VarKind == Variable.Kind.Inout)
                        yield return i;
                }
            }
        }

        /// <summary>
        /// Compares names with IIdentifier.Equals and stops at the first match. If nothing matches,
        /// the loop runs to its end, so the method returns false with index equal to
        /// Variables.Count, not -1.
        /// </summary>
        public bool TryGetIndexOfParam(IIdentifier name, out int index)
        {
            bool retVal = false;
            index = -1;
            for (index = 0; index < Variables.Count; index++)
            {
                if (Variables[index].NameIdentifier.Equals(name))
                {
                    retVal = true;
                    break;
                }
            }
                
            return retVal;
        }
    }
}
