/*
 * Bundles everything a terminal is built from into one value-type record. Every CreateParameters
 * overload ends in the eight-argument one, which assigns each field and returns the struct. The
 * two overloads that take a default name first build the default value with
 * IVariable.CreateVariable. When no connection types are passed to a params overload,
 * AllowedConnectionTypes is an empty array rather than null.
 */
using System;
using RALROVO.EvaluationEngine.FBD.Variables;

namespace RALROVO.EvaluationEngine.FBD.Terminals
{
    public struct TerminalParameters
    {
        public FunctionNode ParentNode;
        public string Name;
        public IVariable Variable;
        public IVariable DefaultValue;
        public TerminalStatus Status;
        public TerminalPresence Presence;
        public Type[] AllowedConnectionTypes;
        public int TerminalOrder;

        public static TerminalParameters CreateParameters(FunctionNode parent_node,
                                                          string name,
                                                          IVariable variable,
                                                          IVariable default_value,
                                                          TerminalStatus status,
                                                          TerminalPresence presence,
                                                          params Type[] allowed_connection_types)
        {
            // Sets TerminalOrder to 0 for callers that give no order.
            return CreateParameters(parent_node, name, variable, default_value, status, presence, allowed_connection_types, 0);
        }

        /// <summary>
        /// Shapes 178's boxes call: the default value is the given variable (the terminal's own when
        /// none is given) under the default name, as the other boxes build it with IVariable.CreateVariable.
        /// </summary>
        public static TerminalParameters CreateParameters(FunctionNode parent_node, string name, IVariable variable, string default_name,
                                                          TerminalStatus status, TerminalPresence presence, params Type[] allowed_connection_types)
        {
            // Passing the Type[] array to the params overload binds it as the array itself, not as
            // one element.
            return CreateParameters(parent_node, name, variable, IVariable.CreateVariable(variable, default_name), status, presence, allowed_connection_types);
        }

        public static TerminalParameters CreateParameters(FunctionNode parent_node, string name, IVariable variable, IVariable default_variable, string default_name,
                                                          TerminalStatus status, TerminalPresence presence, params Type[] allowed_connection_types)
        {
            // Unlike the overload above, this one builds the default value from a separate
            // default_variable rather than from the terminal's own variable.
            return CreateParameters(parent_node, name, variable, IVariable.CreateVariable(default_variable, default_name), status, presence, allowed_connection_types);
        }

        public static TerminalParameters CreateParameters(FunctionNode parent_node,
                                                          string name,
                                                          IVariable variable,
                                                          IVariable default_value,
                                                          TerminalStatus status,
                                                          TerminalPresence presence,
                                                          Type[] allowed_connection_types, int TerminalOrder)
        {
            // Every field of this local struct must be assigned before it can be returned, so each
            // field is set below.
            TerminalParameters parameters;
            parameters.ParentNode = parent_node;
            parameters.Name = name;
            parameters.Variable = variable;
            parameters.DefaultValue = default_value;
            parameters.Status = status;
            parameters.Presence = presence;
            parameters.AllowedConnectionTypes = allowed_connection_types;

            // The parameter TerminalOrder has the same name as the field; the parameters prefix
            // makes this line write the field.
            parameters.TerminalOrder = TerminalOrder;
            return parameters;
        }
    }
}
